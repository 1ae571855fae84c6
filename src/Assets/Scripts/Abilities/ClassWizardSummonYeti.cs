/*
 * Wizard area freeze centred on the player. It shows frost over the surrounding cells and applies
 * Frozen to every enemy in radius 2, or 3 from level 3. It never refuses, so stamina is spent even
 * when no enemy is near.
 */
namespace QualeVel
{
	// Summon Yeti: a yeti's roar of frost freezes the enemies around you.
	class ClassWizardSummonYeti : BaseActivatedAbility
	{
		public override string GetName()
		{
			return "Summon Yeti";
		}

		public override string GetID()
		{
			return "UA_WZ_SY";
		}

		public override string GetCommand()
		{
			return "SummonYeti";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_summon_yeti_highlight";
		}

		public override int GetStaminaCost()
		{
			return 2;
		}

		public int GetRadius()
		{
			if (Level >= 3)
			{
				return 3;
			}
			return 2;
		}

		public int GetDuration()
		{
			if (Level >= 2)
			{
				return 3;
			}
			return 2;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Freeze every enemy within 2 spaces for 2 turns.",
				"Enemies stay frozen for 3 turns.",
				"Freeze every enemy within 3 spaces.",
			};
		}

		public override bool OnActivated()
		{
			AdventureController.Controller.Stamina -= GetStaminaCost();
			Player.PlaySpriterAnimation("blockhead/staff_attack");
			Player.PlaySound("Crystal1");
			// Each cell's effect starts after a random delay of Random(10, 50) / 100, so the cells
			// do not all start at once.
			foreach (Cell C in Player.CurrentCell.GetAdjacentCells(GetRadius(), false))
			{
				C.Flames(Rules.Random(10, 50) / 100f, true);
			}
			// The frozen length is 2 turns, or 3 from level 2. The +1 below comes from the rule in
			// the existing comment.
			foreach (Actor A in GetEnemiesAround(Player.CurrentCell, GetRadius()))
			{
				// Frozen holds a creature while more than one of its turns is left.
				A.ApplyEffect(new QualeVel.Parts.Frozen(GetDuration() + 1));
			}
			return true;
		}
	}
}
