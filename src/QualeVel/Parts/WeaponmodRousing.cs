/*
 * Registers no events and accepts every event unchanged, so it adds no behavior.
 */
using System;

namespace QualeVel.Parts
{
    public class WeaponmodRousing : IPart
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
