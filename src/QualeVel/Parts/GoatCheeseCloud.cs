/*
 * On ActorBeginingTurnInCell, if the event's Actor is the player, plays "Ugh" and lowers that
 * actor's Combat Health by 1. Non-player actors are ignored, and every event then goes on to the
 * base handler.
 */
using System;

namespace QualeVel.Parts
{
    public class GoatCheeseCloud : IPart 
    {
        public GoatCheeseCloud()
        {

        }

        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "ActorBeginingTurnInCell");
        }

        public override bool FireEvent(ActorEvent E)
        {
           if (E.ID == "ActorBeginingTurnInCell")
            {
				Actor a = E.GetParameter("Actor") as Actor;
				if(a.IsPlayer())
				{
					SoundManager.PlaySound("Ugh");
					a.GetPart<Combat>().Health -= 1;
				}
            }

            return base.FireEvent(E);
        }

    }
}
