/*
 * After each AfterCharge event, waits 0.3 seconds and then moves every combat object in the
 * owner's cell and adjacent cells to a random empty cell from GetAdjacentCells(7, false). A sound
 * plays, and the teleport animation plays at both ends, offset 54 units down.
 */
using System;
using System.Collections.Generic;
using Wintellect.PowerCollections;
using UnityEngine;

namespace QualeVel.Parts
{
	public class FlamingGoatfolk : IPart
	{
		public string Damage="4-6";
		float NextFlare = 0.5f;
		public FlamingGoatfolk ()
		{
		}
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "AfterCharge");
		}
		public override void Update()
		{
			
		}
		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "AfterCharge" )
			{
				ParentObject.After(0.3f, delegate() {
					if(ParentObject.CurrentCell != null)
					{
						SoundManager.PlaySound("teleport");
						List<Cell> cs = ParentObject.CurrentCell.GetAllAdjacentCellsIncludingThis();
						foreach(Cell c in cs)
						{
							if(c != null && c.CombatObject != null)
							{
								Actor A = c.CombatObject;
								c.PlayOneoffAnimation("blockhead/wizard_teleport", 0f, new Vector3(0f, -40-14, -100f), null, false);
								if(A == null || A.CurrentCell == null)
								{
									// This return leaves the whole delayed callback, so any cells
									// not yet visited are skipped.
									return;
								}
								List<Cell> adjacentCells = A.CurrentCell.GetAdjacentCells(7, false);
								Cell[] array = Algorithms.RandomShuffle<Cell>(adjacentCells);
								foreach(Cell cell in array)
								{
									if(cell.IsEmpty() && c.IsWalkable())
									{
										A.CurrentCell.RemoveActor(A);
										cell.AddActor(A);
										A.pPhysics.HurryWalk();
										
										A.CurrentCell.PlayOneoffAnimation("blockhead/wizard_teleport", 0f, new Vector3(0f, -40-14, -100f), null, false);
										break;
									}
								}
							}
						}
					}
					
				});
			}
			// Returning true for every event means base FireEvent is never reached from this part.
			return true;
		}
	}
}
