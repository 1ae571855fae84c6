/*
 * After an attack, whenever Rules.Random(1, 100) returns 50 or less, applies EOTPoisoned(2, 2) to
 * the target and plays a poison animation on its cell. This only happens if the target is not
 * destroyed and still has a cell.
 */
using System;
using UnityEngine;

namespace QualeVel.Parts
{
    public class WeaponmodPoisoned : IPart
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

                if (Rules.Random(1, 100) <= 50)
                {
                    if (!t.bDestroyed)
                    {
                        if (t.CurrentCell != null)
                        {
                            t.ApplyEffect(new EOTPoisoned(2, 2));
                            t.CurrentCell.PlayOneoffAnimation("spells/poison", 0f, new Vector3(0f, 0f, -50f), null, false);
                        }
                    }
                }
            }
            return true;
        }
    }
}
