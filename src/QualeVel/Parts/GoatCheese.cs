/*
 * Registers for no events and passes every event straight to the base IPart handling.
 */
using System;

namespace QualeVel.Parts
{
    public class GoatCheese : IPart 
    {
        public GoatCheese()
        {

        }

        public override void Register(Actor Object)
        {
          
        }
        public override bool FireEvent(ActorEvent E)
        {
			
            return base.FireEvent(E);
        }

    }
}
