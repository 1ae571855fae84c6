/*
 * Pops a slime puddle when an actor with a Combat part and without the NoSlip tag steps into its
 * cell. Damage is rolled from the Slime part on the puddle's own actor, and then the puddle is
 * destroyed. Any exception is swallowed.
 */
using System;
using UnityEngine;

using QualeVel.Parts;

namespace QualeVel.Parts
{
	public class BlueSlimePuddle:
	IPart
	{
		public BlueSlimePuddle()
		{
		}
		
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "ActorEnteredCell");
		}
		
		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "ActorEnteredCell") {
				try
				{
					Actor A = E.GetParameter<Actor>("Actor");
					if (!A.HasPart("Combat"))
						return true;
					if (!A.HasTag("NoSlip")) {
						ParentObject.PlaySound("Bubble");
						A.CurrentCell.Bubbles();
						string Damage = ParentObject.GetPart<Slime>().Damage;
						A.GetPart<Combat>().Health -= Rules.Roll(Damage);
						ParentObject.Destroy();
					}
				}
				catch
				{
				}
			}
			return true;
		}
	}
}
