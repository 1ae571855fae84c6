/*
 * Vampire ultimate strike on an adjacent enemy. If a non-boss enemy's health is at or below a
 * threshold set by level, the attack gets a bonus equal to that enemy's current health. The attack
 * always deals double damage.
 */
namespace QualeVel
{
	// Decapitate: a savage blow to an adjacent enemy that kills it outright when it is badly hurt.
	class ClassVampireAbilityDecapitate : BaseActivatedDirectionalAbility
	{
		public ClassVampireAbilityDecapitate()
		{
			bUltimate = true;
		}

		public override string GetName()
		{
			return "Decapitate";
		}

		public override string GetID()
		{
			return "UA_V_De";
		}

		public override string GetCommand()
		{
			return "Decapitate";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_decapitate_highlight";
		}

		public override int GetStaminaCost()
		{
			return 3;
		}

		/// <summary>
		/// The multiplier is 2 at every level, and the argument is ignored.
		/// </summary>
		public override float GetDamageMultiplier(int _Level)
		{
			return 2f;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Deal double damage to an adjacent enemy; kill it outright if it is at half health or less.",
				"Kill it outright if it is at two thirds health or less.",
			};
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			Actor Target = FindTargetInDirection(Dir, 1);
			if (Target == null)
			{
				return Refuse("There's no enemy in that direction.");
			}
			Parts.Combat TargetCombat = Target.GetPart<Parts.Combat>();
			// Integer division rounds down. With a max health of 10, level 1 gives 5 and level 2
			// gives 20 / 3 = 6. Multiplying before dividing keeps two thirds from truncating to 0.
			int Threshold = TargetCombat._MaxHealth / 2;
			if (Level >= 2)
			{
				Threshold = TargetCombat._MaxHealth * 2 / 3;
			}
			// The bonus stays 0 for bosses and for healthier targets. Otherwise it equals the
			// target's current health and goes to AttackActor under the "Decapitate" label.
			int Bonus = 0;
			if (!Target.IsBoss() && TargetCombat.Health <= Threshold)
			{
				Bonus = TargetCombat.Health;
			}
			SpendTurn();
			Player.PlaySound("cleave");
			Player.PlaySpriterAnimation("blockhead/warrior_cleave");
			Player.FireEvent(new ActorEvent("GenericWeaponTriggerUltimate", "Target", Target, "Cell", Target.CurrentCell));
			Player.pPhysics.AttackActor(this, Target, 0, null, "Decapitate", Bonus);
			AdventureController.Controller.SelectDefaultMelee();
			return false;
		}
	}
}
