/*
 * Each time the owner enters a cell, with Chance percent (75 by default) it plays its melee
 * animation and adds an Object actor, Web by default, unless the cell already holds one.
 */
using System;
using UnityEngine;

namespace QualeVel.Parts
{
	public class Spinner : IPart {
		public string Object = "Web";
		public int Chance = 75;
		
		public Spinner()	{
		}
		
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "EnteredCell");
		}
		
		public override bool FireEvent(ActorEvent E)	{
			if (E.ID == "EnteredCell") {
				if (Rules.Random(1, 100) <= Chance) {
					if (!ParentObject.CurrentCell.HasActor(this.Object))
						ParentObject.CurrentCell.AddActor(this.Object);
					ParentObject.PlaySpriterTagAnimation("Animation_Melee", null);
				}
				return true;
			}
			return base.FireEvent(E);
		}
	}
}
