/*
 * After an attack, pushes the target in the direction from the attacker's cell to the target's
 * cell. It scans cells in that direction until the next one is missing or has a nonzero Wall. The
 * target then moves to the farthest empty cell seen, and the roll animation plays either way.
 */
using System;
using UnityEngine;

namespace QualeVel.Parts
{
    public class WeaponmodPushing : IPart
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
                if (ParentObject.CurrentCell != null)
                {
                    if (t.CurrentCell != null)
                    {
                        string dir = ParentObject.CurrentCell.GetDirectionFromCell(t.CurrentCell);
                        Cell c = null;

                        Cell c2 = t.CurrentCell.GetCellFromDirection(dir);
                        // c keeps the last empty cell seen, so occupied cells are passed over. For
                        // example, if the cells are empty, occupied, empty, then a wall, the
                        // target lands in the third cell.
                        while (c2 != null)
                        {
                            // A player being pushed fires PlayerEnteringCell on every scanned
                            // cell, not only the one it lands in.
                            if (t.IsPlayer())
                            {
                                if (c2 != null)
                                {
                                    c2.FireEvent("PlayerEnteringCell");
                                }
                            }
                            if (c2.IsEmpty())
                            {
                                c = c2;
                            }
                            Cell c3 = c2.GetCellFromDirection(dir);
                            if (c3 == null || c3.Wall != 0)
                            {
                                break;
                            }
                            c2 = c3;
                        }
                        // With no empty cell on the line, the target stays where it is.
                        if (c != null)
                        {
                            c.AddActor(t);
                        }
                        t.PlaySpriterAnimation("blockhead/archer_roll");
                    }
                }
            }
            return true;
        }
    }
}
