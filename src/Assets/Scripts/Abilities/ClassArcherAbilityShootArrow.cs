/*
 * Archer basic ranged attack. It finds the first target within 7 cells in the chosen direction,
 * shoots it and fires AfterShootArrow with the target and its cell.
 */
namespace QualeVel
{
	// Shoot Arrow: hits the first enemy in a chosen direction.
	class ClassArcherAbilityShootArrow : BaseActivatedDirectionalAbility
	{
		public override string GetName()
		{
			return "Shoot Arrow";
		}

		public override string GetID()
		{
			return "UA_A_FA";
		}

		public override string GetCommand()
		{
			return "ShootArrow";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_shoot_arrow_highlight";
		}

		public override int GetStaminaCost()
		{
			return 1;
		}

		/// <summary>
		/// A value of -1 means the ability's own Level. For example, level 2 gives 1.5, level 3 or
		/// more gives 2, and level 1 or lower gives 1.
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
				"Shoot an arrow at the first enemy in a direction.",
				"Arrows deal 50% more damage.",
				"Arrows deal double damage.",
			};
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			// The search distance is fixed at 7 and does not change with level.
			Actor Target = FindTargetInDirection(Dir, 7);
			if (Target == null)
			{
				return Refuse("There's no enemy in that direction.");
			}
			// The cell is read before Shoot, so the event carries the cell the target stood on
			// when the arrow was fired.
			Cell TargetCell = Target.CurrentCell;
			Shoot(Target, "blockhead/throw");
			Player.FireEvent(new ActorEvent("AfterShootArrow", "Target", Target, "Cell", TargetCell));
			AdventureController.Controller.SelectDefaultMelee();
			return false;
		}
	}
}
