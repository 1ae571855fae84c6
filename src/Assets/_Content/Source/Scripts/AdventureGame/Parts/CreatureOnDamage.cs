/*
 * Each OnDamage event on the owner spawns a rolled number of creatures into shuffled free cells
 * from GetAdjacentCells(2, false). It returns true once the count is met and otherwise defers to
 * base.
 */
using System;
using System.Collections.Generic;
using Wintellect.PowerCollections;

namespace QualeVel.Parts
{
	public class CreatureOnDamage : IPart
	{
		public string Creature;
		public string Number;
		public CreatureOnDamage ()
		{
		}
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "OnDamage");
		}
		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "OnDamage" && this.ParentObject.CurrentCell != null)
			{
				List<Cell> adjacentCells = this.ParentObject.CurrentCell.GetAdjacentCells(2, false);
				Cell[] array = Algorithms.RandomShuffle(adjacentCells);
				int num = Rules.Roll(Number);
				Cell[] array2 = array;
				for (int i = 0; i < array2.Length; i++)
				{
					Cell cell = array2[i];
					if (cell.IsUnoccupied())
					{
						string text = Creature;
						// A leading '#' marks Creature as an encounter table, so each spawn rolls
						// its own creature from the rest of the string.
						if (this.Creature[0] == '#')
						{
							text = EncounterManager.RollOneFrom(this.Creature.Substring(1));
						}
						cell.AddActor(ActorFactory.CreateActor(text));
						num--;
						if (num <= 0)
						{
							return true;
						}
					}
				}
			}
			return base.FireEvent(E);
		}
	}
}
