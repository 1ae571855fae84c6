/*
 * Teleporting lilypad. When an actor with a Combat part triggers ActorEnteredCell, it scans the
 * whole map for other cells holding a LilypadTeleport actor and picks one at random. It moves the
 * actor there, swapping with any combat actor already on the target. It then marks the actor as
 * having acted, shrinks it in from a flat scale, and plays a sound and animation at the source
 * cell. A static flag shared by every instance blocks handling while one teleport is in progress.
 */
using System;
using System.Collections.Generic;
using Wintellect.PowerCollections;

namespace QualeVel.Parts
{
    public class LilypadTeleport : IPart
    {
        /// <summary>
        /// Static, so while it is set every LilypadTeleport ignores ActorEnteredCell, including
        /// events raised by the AddActor calls during a teleport.
        /// </summary>
        static bool bTeleportHappening = false;



        public LilypadTeleport()
            : base()
        {
        }

        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "ActorEnteredCell");
        }
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "ActorEnteredCell")
            {
                if (bTeleportHappening)
                {
                    return true;
                }
                try
                {
                    Actor a = E.GetParameter<Actor>("Actor");
                    if (!a.HasPart("Combat"))
                    {
                        return true;
                    }
                    // Set only after the Combat check. The finally block clears it on every exit,
                    // including the returns inside the try.
                    bTeleportHappening = true;

                    List<Cell> LilypadCells = new List<Cell>();
                    for (Int32 x = 0; x < this.ParentObject.CurrentCell.ParentMap.Width; x++)
                    {
                        for (Int32 y = 0; y < this.ParentObject.CurrentCell.ParentMap.Height; y++)
                        {
                            if (this.ParentObject.CurrentCell.ParentMap.Cells[x, y].HasActor("LilypadTeleport"))
                            {
                                // Excludes this lilypad's cell and any cell where the stepping
                                // actor is the combat object.
                                if (this.ParentObject.CurrentCell.ParentMap.Cells[x, y] != this.ParentObject.CurrentCell && this.ParentObject.CurrentCell.ParentMap.Cells[x, y].CombatObject != a)
                                    LilypadCells.Add(this.ParentObject.CurrentCell.ParentMap.Cells[x, y]);
                            }
                        }
                    }
                    // With no other teleport lilypad on the map, the actor stays where it is and
                    // the event returns true.
                    if (LilypadCells.Count < 1)
                    {
                        bTeleportHappening = false;
                        return true;
                    }
                    Cell[] LilypadCellsShuffled = Algorithms.RandomShuffle(LilypadCells);
                    // An occupied target swaps places: its combat actor is moved onto this
                    // lilypad's cell before the stepping actor goes to the target.
                    if (LilypadCellsShuffled[0].CombatObject != null)
                    {
                        this.ParentObject.CurrentCell.AddActor(LilypadCellsShuffled[0].CombatObject);
                        LilypadCellsShuffled[0].AddActor(E.GetParameter<Actor>("Actor"));
                        E.GetParameter<Actor>("Actor").pPhysics.bActed = true;
                        E.GetParameter<Actor>("Actor").pPhysics.HurryWalk();
                        iTween.ScaleFrom(E.GetParameter<Actor>("Actor").pPhysics.Skeleton.Bones[0].BoneObject, new UnityEngine.Vector3(0, 0, 1), 0f, true);
                        AdventureController.Controller.Player.PlaySound("teleport");
                        this.ParentObject.CurrentCell.PlayOneoffAnimation("blockhead/wizard_teleport", 0f, new UnityEngine.Vector3(0, -54, -100), null);
                        bTeleportHappening = false;
                        // Both teleport branches return false, while every other path returns
                        // true.
                        return false;
                    }
                    else
                    {
                        LilypadCellsShuffled[0].AddActor(E.GetParameter<Actor>("Actor"));
                        E.GetParameter<Actor>("Actor").pPhysics.bActed = true;
                        E.GetParameter<Actor>("Actor").pPhysics.HurryWalk();
                        iTween.ScaleFrom(E.GetParameter<Actor>("Actor").pPhysics.Skeleton.Bones[0].BoneObject, new UnityEngine.Vector3(0, 0, 1), 0f, true);
                        AdventureController.Controller.Player.PlaySound("teleport");
                        this.ParentObject.CurrentCell.PlayOneoffAnimation("blockhead/wizard_teleport", 0f, new UnityEngine.Vector3(0, -54, -100), null);
                        bTeleportHappening = false;
                        return false;

                    }
                }
                catch(Exception)
                {
                }
                finally
                {
                    bTeleportHappening = false;
                }
                return true;
            }
            return true;
        }
    }
}
