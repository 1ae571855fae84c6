/*
 * Wizard single-target ranged attack. The picked cell must pass the inherited range check, and its
 * occupant must be a non-player actor. The missile's damage multiplier grows with level.
 */
namespace QualeVel
{
	// Magic Missile: a bolt at one creature you can see.
	class ClassWizardMagicMissile : BaseTargetedAbility
	{
		public override string GetName()
		{
			return "Magic Missile";
		}

		public override string GetID()
		{
			return "UA_WZ_MM";
		}

		public override string GetCommand()
		{
			return "MagicMissile";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_magic_missile_highlight";
		}

		public override int GetStaminaCost()
		{
			return 1;
		}

		public override int GetRange()
		{
			return 7;
		}

		/// <summary>
		/// A value of -1 means the current Level. Level 2 gives 1.5, level 3 or more gives 2, and
		/// lower levels give 1.
		/// </summary>
		public override float GetDamageMultiplier(int _Level)
		{
			if (_Level == -1)
			{
				return GetDamageMultiplier(Level);
			}
			if (_Level >= 3)
			{
				return 2f;
			}
			if (_Level == 2)
			{
				return 1.5f;
			}
			return 1f;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Fire a missile at an enemy you can see.",
				"The missile deals 50% more damage.",
				"The missile deals double damage.",
			};
		}

		public override ViewTargetedAbility._OnSelected GetOnSelected()
		{
			return delegate (int x, int y) {
				if (!InRange(x, y))
				{
					return;
				}
				// InRange has already confirmed that this cell exists, so reading it again here
				// cannot return null.
				Actor Target = AdventureController.Controller.CurrentMap.GetCell(x, y).CombatObject;
				// The targeting view is closed before the occupant check, so both the refusal and
				// the shot happen with the dungeon view showing.
				AdventureController.Controller.Views.SetView("Dungeon");
				if (Target == null || Target.IsPlayer())
				{
					Refuse("There's nothing there to hit.");
					return;
				}
				Shoot(Target, "blockhead/staff_attack");
			};
		}
	}
}
