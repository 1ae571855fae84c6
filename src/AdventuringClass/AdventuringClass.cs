/*
 * Builds the hero's dungeon ability list from ClassManager's class data and indexes it by command.
 * The constructor first adds a melee ability that needs no levels. It then walks the class's
 * ability IDs in order, swaps each root ability for the player's chosen upgrade, and creates it by
 * type name through reflection. It keeps the first three normal abilities and the first ultimate.
 * FinalizeAbilities must run after _Abilites changes so that AbilitiesByCommand matches it, and
 * melee damage comes from the equipped weapon's blueprint plus a hero-level bonus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel
{
	// The hero's ability set in a dungeon: slot 0 is the basic melee, 1-3 the class abilities, 4 the ultimate.
	public class AdventuringClass
	{
		public const int Slots = 5;

		public string Class;
		public List<BaseAdventuringAbility> _Abilites = new List<BaseAdventuringAbility>();
		public Dictionary<string, BaseAdventuringAbility> AbilitiesByCommand = new Dictionary<string, BaseAdventuringAbility>();

		public AdventuringClass(string _Class)
		{
			Class = _Class;

			BaseMeleeAbility Melee = new BaseMeleeAbility();
			// With bCanLevel false, CanUse skips the level check, so melee works at Level 0.
			Melee.bCanLevel = false;
			_Abilites.Add(Melee);

			List<BaseAdventuringAbility> Normal = new List<BaseAdventuringAbility>();
			BaseAdventuringAbility Ultimate = null;
			if (ClassManager.Class != null && ClassManager.Class.ContainsKey(_Class))
			{
				ClassInfo Info = ClassManager.Class[_Class];
				foreach (string ID in Info.AbilityIDs)
				{
					AbilityInfo Ability = Info.Abilities[ID];
					// Entries with a Parent are upgrades, reached only through ChosenUpgrade;
					// entries without a Class name have nothing to instantiate.
					if (!string.IsNullOrEmpty(Ability.Parent) || string.IsNullOrEmpty(Ability.Class))
					{
						continue;
					}
					Ability = ChosenUpgrade(_Class, Ability);
					BaseAdventuringAbility Created = CreateAbility(Ability.Class);
					if (Created == null)
					{
						continue;
					}
					// Later ultimates and any normal ability past the third are dropped, so the
					// order of AbilityIDs decides which survive.
					if (Created.bUltimate)
					{
						if (Ultimate == null)
						{
							Ultimate = Created;
						}
					}
					else if (Normal.Count < 3)
					{
						Normal.Add(Created);
					}
				}
			}
			// Normals go before the ultimate, so the ultimate sits at index 1 + Normal.Count:
			// index 4 only when three normals were found.
			_Abilites.AddRange(Normal);
			if (Ultimate != null)
			{
				_Abilites.Add(Ultimate);
			}
			FinalizeAbilities();
		}

		// A level 5+ choice made in town (<Class>_Sel_<Level>) takes its Parent's slot.
		static AbilityInfo ChosenUpgrade(string _Class, AbilityInfo Ability)
		{
			for (int Level = 5; Level <= ClassManager.GetClassLevel(_Class); Level++)
			{
				AbilityInfo Pick = ClassManager.GetAbilityInfo(_Class, Level, ClassManager.GetSelectedAbility(_Class, Level));
				if (Pick != null && Pick.Parent == Ability.ID && !string.IsNullOrEmpty(Pick.Class))
				{
					// Ability is replaced here, so a later level's pick whose Parent is the
					// earlier pick chains on; below class level 5 the loop never runs and the root
					// is returned.
					Ability = Pick;
				}
			}
			return Ability;
		}

		static BaseAdventuringAbility CreateAbility(string TypeName)
		{
			// The namespaced name is tried first, then the bare name; a type that is missing, is
			// not an ability or is abstract is logged and gives null, which the constructor skips.
			Type T = Type.GetType("QualeVel." + TypeName) ?? Type.GetType(TypeName);
			if (T == null || !typeof(BaseAdventuringAbility).IsAssignableFrom(T) || T.IsAbstract)
			{
				Debug.LogError("Unknown ability class " + TypeName);
				return null;
			}
			return (BaseAdventuringAbility)Activator.CreateInstance(T);
		}

		public List<BaseAdventuringAbility> GetAbilities()
		{
			return _Abilites;
		}

		// Rebuilds the command lookup after _Abilites changed.
		public void FinalizeAbilities()
		{
			AbilitiesByCommand = new Dictionary<string, BaseAdventuringAbility>();
			foreach (BaseAdventuringAbility Ability in _Abilites)
			{
				if (Ability != null)
				{
					// If two abilities share a command, the later one in _Abilites stays in the
					// lookup.
					AbilitiesByCommand[Ability.GetCommand()] = Ability;
				}
			}
		}

		// Basic melee damage: the weapon's Damage tag ("low-high"), else 1-3, plus one per hero level above the first.
		public int GetLowerDamage()
		{
			return WeaponDamage(0) + LevelBonus();
		}

		public int GetUpperDamage()
		{
			return WeaponDamage(1) + LevelBonus();
		}

		int LevelBonus()
		{
			if (AdventureController.Controller == null)
			{
				return 0;
			}
			// Level 1 gives 0 and level 4 gives 3; levels at or below 1 give 0.
			return Math.Max(0, AdventureController.Controller.Level - 1);
		}

		static int WeaponDamage(int Index)
		{
			int[] Range = new int[] { 1, 3 };
			string Weapon = PickEquipmentView.Weapon;
			if (!string.IsNullOrEmpty(Weapon) && ActorFactory.Factory.Blueprints.ContainsKey(Weapon))
			{
				string Damage = ActorFactory.Factory.Blueprints[Weapon].GetTag("Damage", string.Empty);
				if (!string.IsNullOrEmpty(Damage))
				{
					// Example: "2-5" gives {2, 5}; "4" gives {4, 4}; "2-x" gives {2, 2}; "x-5"
					// fails the first parse and keeps 1-3. At hero level 3, "2-5" yields 4 to 7.
					string[] Split = Damage.Split('-');
					int Low;
					int High;
					if (int.TryParse(Split[0], out Low))
					{
						Range[0] = Low;
						Range[1] = (Split.Length > 1 && int.TryParse(Split[1], out High)) ? High : Low;
					}
				}
			}
			return Range[Index];
		}
	}
}
