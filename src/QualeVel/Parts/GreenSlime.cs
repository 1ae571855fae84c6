/*
 * Counts down BeginTurn events, then replaces the slime with a "GreenSlime" actor on Easy or
 * "GreenSlime_Hard" otherwise, and destroys the original. EnteredCell adds it to the controller's
 * active actors so it receives turns.
 */
using System;
using UnityEngine;

using QualeVel.Parts;

namespace QualeVel.Parts
{
	public class GreenSlime : IPart {
		public int Count = 5;
		
		public GreenSlime()	{
		}
		
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "EnteredCell");
			Object.RegisterPartEvent(this, "BeginTurn");
		}
		
		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "EnteredCell") {
				AdventureController.Controller.AddActiveActor(ParentObject, true);
			}
			if (E.ID == "BeginTurn")
			{
				// Each BeginTurn ticks the countdown and marks the slime as having acted; with the
				// default 5, the fifth turn hatches.
				ParentObject.pPhysics.bActed = true;
				Count--;
				if (Count <= 0)	{
					if	(ParentObject.CurrentCell	!= null) {
						// A combat actor in the cell postpones the hatch; Count stays at or below
						// zero, so each later turn retries.
						if (ParentObject.CurrentCell.CombatObject != null)
							return true;
						if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Easy)
							ParentObject.CurrentCell.AddActor("GreenSlime");
						else
							ParentObject.CurrentCell.AddActor("GreenSlime_Hard");

						SoundManager.PlaySound("slurp");
					}
					ParentObject.Destroy();
				} else {
					LeanTween.punchscale(ParentObject.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0.15f, 0.15f, 1f), 1f);
				}
			}
			return true;
		}
	}
}
