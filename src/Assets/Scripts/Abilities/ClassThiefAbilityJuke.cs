/*
 * Thief sidestep. It dashes 1 cell, or 2 from level 2, in the chosen direction. On success it
 * returns to the default melee ability.
 */
namespace QualeVel
{
	// Juke: slip aside to an empty space without using your turn.
	class ClassThiefAbilityJuke : BaseActivatedDirectionalAbility
	{
		public override string GetName()
		{
			return "Juke";
		}

		public override string GetID()
		{
			return "UA_T_Juk";
		}

		public override string GetCommand()
		{
			return "Juke";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_juke_highlight";
		}

		/// <summary>
		/// From level 3 the cost is 0, so the stamina check in OnBeforeMove always passes.
		/// </summary>
		public override int GetStaminaCost()
		{
			if (Level >= 3)
			{
				return 0;
			}
			return 1;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Step one space in a direction without using your turn.",
				"Step up to two spaces.",
				"Juking costs no stamina.",
			};
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			// Unlike Roll, this never touches bActed, so the player can still act after a juke.
			if (Dash(Dir, (Level >= 2) ? 2 : 1))
			{
				AdventureController.Controller.SelectDefaultMelee();
			}
			return false;
		}
	}
}
