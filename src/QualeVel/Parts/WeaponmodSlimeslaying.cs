/*
 * After an attack, a target tagged MonsterTypeSlime that still has a cell and is not destroyed
 * loses 2 more Health. The loss is subtracted straight from its Combat part.
 */
using System;

namespace QualeVel.Parts
{
    public class WeaponmodSlimeslaying : IPart
    {
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "AfterAttack");
        }
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "AfterAttack")
            {
                Actor t = E.GetParameter<Actor>("Target");
                if (t.HasTag("MonsterTypeSlime"))
                {
                    if (t.CurrentCell != null && !t.bDestroyed)
                    {
                        t.GetPart<Combat>().Health -= 2;
                    }
                }
            }
            return true;
        }
    }
}
