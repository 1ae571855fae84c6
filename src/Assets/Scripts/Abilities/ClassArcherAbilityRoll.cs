/*
 * Archer dash that moves the player up to 2 cells, or 3 from level 2, in the chosen direction.
 * Only a successful Dash plays the animation, fires AfterArcherRoll and returns to the default
 * melee ability.
 */
namespace QualeVel
{
	// Roll: tumble up to two spaces in a chosen direction.
	class ClassArcherAbilityRoll : BaseActivatedDirectionalAbility
	{
		public override string GetName()
		{
			return "Roll";
		}

		public override string GetID()
		{
			return "UA_A_Rol";
		}

		public override string GetCommand()
		{
			return "ArcherRoll";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_roll_highlight";
		}

		public override int GetStaminaCost()
		{
			return 1;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Roll up to two spaces in a direction.",
				"Roll up to three spaces.",
				"Rolling no longer uses your turn.",
			};
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			if (Dash(Dir, (Level >= 2) ? 3 : 2))
			{
				// Below level 3 this marks the turn as used. At level 3 and above it writes false,
				// so the player may still act after rolling.
				Player.pPhysics.bActed = Level < 3;
				Player.pPhysics.Skeleton.PlaySpriterAnimation("blockhead/archer_roll");
				Player.FireEvent("AfterArcherRoll");
				AdventureController.Controller.SelectDefaultMelee();
			}
			return false;
		}
	}
}
