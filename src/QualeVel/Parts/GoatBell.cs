/*
 * On the owner's death, puts one actor of the Object blueprint into a random cell from
 * GetAdjacentCells(6) that is really empty, with sounds and a smoke puff. Only the first empty
 * cell in shuffled order is used, and none spawns if no cell qualifies. The event always goes on
 * to the base handler.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Wintellect.PowerCollections;

namespace QualeVel.Parts
{
	public class GoatBell : IPart {
		public string Object = "GoatfolkMauler_Easy";
		
		public GoatBell()	{
		}
		
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "BeforeDeath");
		}
		
		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "BeforeDeath" && ParentObject.CurrentCell != null) {
				List<Cell> Cells = ParentObject.CurrentCell.GetAdjacentCells(6);
				Cell[] RandCells = Algorithms.RandomShuffle<Cell>(Cells);
				foreach (Cell C in RandCells) {
					if (C.IsReallyEmpty()) {
						Player.PlaySound("Ding");
						C.AddActor(ActorFactory.CreateActor(Object));
						Player.PlaySound("poof");
						C.PlayOneoffAnimation("blockhead/smoke_puff", 0, new Vector3(0, -24, -100));
						return base.FireEvent(E);
					}
				}
			}
			return base.FireEvent(E);
		}
	}
}
