/*
 * Before this weapon deals damage, whenever Rules.Random(1, 100) returns 50 or less, spawns one
 * "Jar" loot in the target's current cell through AdventureController.SpawnLoot.
 */
using System;
using QualeVel.Particles;
using UnityEngine;

namespace QualeVel.Parts
{
    public class WeaponmodWealth : IPart
    {
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "BeforeDealDamage");
        }
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "BeforeDealDamage")
            {
                Actor a = E.GetParameter<Actor>("Target");
                if (Rules.Random(1, 100) <= 50)
                {
                    AdventureController.Controller.SpawnLoot(a.CurrentCell, 1, "Jar");
                }
            }
            return true;
        }
    }
}
