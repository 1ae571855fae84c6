/*
 * Adds webbing to attacks. A FlightTarget event applies Webbed(2) to its target. After a cape
 * spin, every adjacent cell's combat object that is not the player gets Webbed(1).
 */
using System;
using System.Collections.Generic;

namespace QualeVel.Parts
{
    public class WeaponmodOrbWeaver : IPart
    {
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "FlightTarget");
            Object.RegisterPartEvent(this, "AfterCapeSpin");
        }
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "FlightTarget")
            {
                Actor t = E.GetParameter<Actor>("Target");

                t.ApplyEffect(new Webbed(2));
                return true;
            }
            if (E.ID == "AfterCapeSpin")
            {
                // If the owner has no cell, the spin webs nothing.
                if (ParentObject.CurrentCell != null)
                {
                    List<Cell> cells = ParentObject.CurrentCell.GetAdjacentCells();
                    foreach (Cell c in cells)
                    {
                        if (c.CombatObject != null && !c.CombatObject.IsPlayer())
                        {
                            c.CombatObject.ApplyEffect(new Webbed(1));
                        }
                    }
                }
            }
            return true;
        }
    }
}
