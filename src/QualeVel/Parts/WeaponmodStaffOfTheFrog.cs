/*
 * Has no registered events and its FireEvent does nothing but return true.
 */
using System;

namespace QualeVel.Parts
{
    public class WeaponmodStaffOfTheFrog : IPart
    {
        public override void Register(Actor Object)
        {
        }
        public override bool FireEvent(ActorEvent E)
        {
            return true;
        }
    }
}
