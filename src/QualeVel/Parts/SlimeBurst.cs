/*
 * On the owner's death, drops actors of the Object blueprint. With Radius 0, one goes into the
 * owner's cell. Any other Radius rolls Amount and places that many: one in the owner's cell and
 * the rest in shuffled walkable cells from GetAdjacentCells(1). The event reaches the base handler
 * only if the count is not used up first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Wintellect.PowerCollections;

using QualeVel.Parts;

namespace QualeVel.Parts
{
	public class SlimeBurst : IPart
	{
		public int Radius = 0;
		public string Amount = "1";
		public string Object = "Slime";
		
		public SlimeBurst()	{
		}
		
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "BeforeDeath");
		}
		
		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "BeforeDeath")
			{
				if (Radius == 0) {
					if	(ParentObject.CurrentCell	!= null)
						ParentObject.CurrentCell.AddActor(ActorFactory.CreateActor(Object));
				} else
					if	(ParentObject.CurrentCell	!= null) {
						List<Cell> Cells = ParentObject.CurrentCell.GetAdjacentCells(1);
						Cell[] RandCells = Algorithms.RandomShuffle<Cell>(Cells);
						// The owner's cell counts as the first placement. With Amount "3", i
						// becomes 2 after it, and two walkable neighbours are filled; fewer appear
						// if walkable neighbours run out.
						int i = Rules.Roll(this.Amount);
						i -= 1;
						if (ParentObject.CurrentCell != null)
							ParentObject.CurrentCell.AddActor(ActorFactory.CreateActor(Object));
						for (int ij = 0; ij < RandCells.Length; ij++) {
							if (i <= 0)
								return true;
							if (RandCells[ij].IsWalkable()) {
								RandCells[ij].AddActor(ActorFactory.CreateActor(Object));
								i -= 1;
							}
							if (i <= 0)
								return true;
						}
					}
			}
			return base.FireEvent(E);
		}
	}
}
