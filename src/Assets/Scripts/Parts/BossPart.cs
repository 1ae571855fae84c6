/*
 * Marks a boss whose death clears the map and bumps a dungeon counter. BeforeDeath writes the
 * Dungeon game-state value as its preference value plus one. AfterDeath, on any difficulty except
 * "Savage", destroys the other combat objects on the map.
 */
using System;

namespace QualeVel.Parts
{
	public class BossPart : IPart
	{
		private string Achivement = "DUNGEON1_HARD";

		private string Dungeon = "Ick1";

		public BossPart()
		{
		}

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "BeforeDeath");
			Object.RegisterPartEvent(this, "AfterDeath");
		}

		public override void Unregister(Actor Object)
		{
			Object.UnregisterPartEvent(this, "BeforeDeath");
			Object.UnregisterPartEvent(this, "AfterDeath");
		}

		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "AfterDeath" && Rules.GetDifficulty() != "Savage")
			{
				foreach (Cell cell in this.ParentObject.CurrentCell.ParentMap.AllCells)
				{
					// Spared here: empty cells, the player, this boss itself, and anything
					// carrying "nobossdeath" as either a property or a tag.
					if (cell.CombatObject != null && !cell.CombatObject.IsPlayer() && cell.CombatObject != this.ParentObject && !cell.CombatObject.HasProperty("nobossdeath") && !cell.CombatObject.HasTag("nobossdeath"))
					{
						cell.CombatObject.Destroy();
					}
				}
			}
			if (E.ID == "BeforeDeath")
			{
				Rules.SetGamestateInt(this.Dungeon, Rules.GetPrefInt(this.Dungeon) + 1);
			}
			return true;
		}
	}
}
