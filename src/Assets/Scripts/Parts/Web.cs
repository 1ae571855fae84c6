/*
 * A web that, when an actor without the NoWeb tag enters its cell, destroys itself, webs that
 * actor and marks it as having acted.
 */
using System;
using UnityEngine;
using QualeVel;

namespace QualeVel.Parts
{
	public class Web : IPart
	{
		public Web ()
		{
		}

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent (this, "ActorEnteringCell");
		}

		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "ActorEnteringCell") {
				Actor a = E.GetParameter<Actor>("Actor");
                if (!a.HasTag("NoWeb"))
                {
                    ParentObject.Destroy();
                    // An actor that is already webbed gets no second effect.
                    if (!a.HasEffect("Webbed"))
                    {
                        a.ApplyEffect(new Webbed(1));
                    }
                    a.pPhysics.bActed = true;
                }
			}

			return true;
		}

	}
}
