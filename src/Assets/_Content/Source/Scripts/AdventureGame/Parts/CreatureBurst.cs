/*
 * On its owner's BeforeDeath event, spawns a rolled number of creatures into shuffled free
 * neighbouring cells. Each spawned creature copies the owner's NoLoot flag and grows in from zero
 * scale.
 */
using System;
using Wintellect.PowerCollections;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel.Parts
{
	public class CreatureBurst : IPart
	{
		public string Creature;
		public string Number;
		public CreatureBurst ()
		{
		}
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "BeforeDeath");
		}
		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "BeforeDeath" && this.ParentObject.CurrentCell != null)
			{
				List<Cell> adjacentCells = this.ParentObject.CurrentCell.GetAdjacentCells();
				Cell[] array = Algorithms.RandomShuffle(adjacentCells);
				// The count drops only after a spawn, so a roll of 0 still yields one creature and
				// returns true. A roll of 3 with two free cells yields two creatures and then
				// falls through to base.
				int num = Rules.Roll(Number);
				Cell[] array2 = array;
				for (int i = 0; i < array2.Length; i++)
				{
					Cell cell = array2[i];
					if (cell.IsUnoccupied())
					{
						string text = Creature;
						// A leading '#' makes Creature an encounter table name, and a creature is
						// rolled from it for each spawn.
						if (this.Creature[0] == '#')
						{
							text = EncounterManager.RollOneFrom(this.Creature.Substring(1));
						}
						Actor actor = cell.AddActor(ActorFactory.CreateActor(text));
						if(actor != null && this.ParentObject.HasProperty("NoLoot"))
						{
							actor.SetLongProperty("NoLoot",1);
						}
						LeanTween.scalefrom(actor.pPhysics.Skeleton.Bones[0].BoneObject,  new Vector3(0, 0, 0), 1.00f);
						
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
