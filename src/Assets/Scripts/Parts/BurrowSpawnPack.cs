/*
 * Makes a pack member burrow underground and resurface beside the player. When one member is
 * destroyed, it triggers nearby members that share its blueprint and its SpawnBatch property. On
 * its next turn, each triggered member leaves its cell and shrinks out of sight. It then spends
 * turns burrowed before popping up in a free walkable cell around the player. State moves from
 * Normal to Triggered to Burrowed and back to Normal, and TurnsLeft counts the burrowed turns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using QualeVel.Parts;

namespace QualeVel.Parts {
    public class BurrowSpawnPack : IPart
    {
        /// <summary>
        /// Phase of the burrow cycle; it is changed only by Trigger and by the turn events below.
        /// </summary>
        public BurrowSpawnPackState State;
        public bool bTriggered = false;
        /// <summary>
        /// Burrowed turns left before the member resurfaces; set to 5 whenever the actor burrows.
        /// </summary>
        public int TurnsLeft = 3;
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "BeforeBeginTurn");
            Object.RegisterPartEvent(this, "BeforeBeginPlayerTurn");
            Object.RegisterPartEvent(this, "Destroyed");
        }
        public override void Unregister(Actor Object)
        {

        }
        public void Trigger()
        {
            // Only a Normal member can be triggered, so one already triggered or burrowed ignores
            // further deaths in its pack.
            if (State == BurrowSpawnPackState.Normal)
            {
                State = BurrowSpawnPackState.Triggered;
            }
        }
        public override bool FireEvent(ActorEvent E)
        {
            if(E.ID == "Destroyed")
            {
                if (ParentObject.CurrentCell != null)
                {
                    List<Cell> Cells = new List<Cell>();
                    // Gathers the cells GetAdjacentCells yields for 7 around the dying member.
                    // Only members matching both blueprint and SpawnBatch are triggered, so
                    // separate packs of the same monster stay apart.
                    ParentObject.CurrentCell.GetAdjacentCells(7, Cells);

                    foreach (Cell Cell in Cells)
                    {
                        if (Cell.CombatObject != null)
                        {
                            if (Cell.CombatObject != ParentObject)
                            {
                                if (Cell.CombatObject.Blueprint == ParentObject.Blueprint)
                                {
                                    if (Cell.CombatObject.GetProperty("SpawnBatch",string.Empty) == ParentObject.GetProperty("SpawnBatch",string.Empty))
                                    {
                                        Cell.CombatObject.GetPart<BurrowSpawnPack>().Trigger();
                                    }
                                }
                            }
                        }
                    }
                }
                
                return true;
            }
            else if (E.ID == "BeforeBeginTurn" || E.ID == "BeforeBeginPlayerTurn")
            {
                if (ParentObject.Dead)
                {
                    return true;
                }
                if(State == BurrowSpawnPackState.Burrowed)
                {
                    // Each burrowed turn is spent doing nothing. With TurnsLeft at 5 after
                    // burrowing, the count reaches -1 on the sixth burrowed turn, and the
                    // resurfacing search starts then.
                    ParentObject.pPhysics.bActed = true;
                    TurnsLeft--;
                    if (TurnsLeft < 0)
                    {
                        if (Player.CurrentCell != null)
                        {
                            // Tries i from 0 to 6 with GetAdjacentCells around the player and
                            // takes the first walkable, unoccupied cell. If none is found, the
                            // actor stays burrowed and TurnsLeft keeps falling, so the search
                            // repeats every turn.
                            for (int i = 0; i < 7; i++)
                            {
                                List<Cell> Cells = new List<Cell>();
                                Player.CurrentCell.GetAdjacentCells(i, Cells);
                                foreach (Cell Cell in Cells)
                                {
                                    if (Cell.IsWalkable())
                                    {
                                        if(Cell.CombatObject == null)
                                        {
                                            //WAKE UP HERE!!!
                                            Cell.AddActor(ParentObject);
                                            ParentObject.pPhysics.HurryWalk();
                                            LeanTween.scalefrom(ParentObject.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0, 0, 1), 1f);
                                            State = BurrowSpawnPackState.Normal;
                                            SoundManager.PlaySound("Popping");
                                            return true;
                                        }                                    
                                    }
                                }
                            }
                        }
                    }
                }
                // This is checked after the Burrowed branch, so the turn on which a member burrows
                // does not also count down TurnsLeft.
                if (State == BurrowSpawnPackState.Triggered)
                {
                    // While FreezeAnimation is positive, the member spends its turns waiting and
                    // burrows on the first turn after it ends.
                    if (ParentObject.FreezeAnimation > 0)
                    {
                        ParentObject.pPhysics.bActed = true;
                        return true;
                    }
                    ParentObject.pPhysics.bActed = true;
                    State = BurrowSpawnPackState.Burrowed;
                    if (ParentObject.CurrentCell != null)
                    {
                        SoundManager.PlaySound("poof");
                        // The actor leaves its cell and holds no cell while burrowed, until
                        // AddActor places it beside the player.
                        ParentObject.CurrentCell.RemoveActor(ParentObject);
                        ParentObject.CurrentCell = null;
                    }
                    LeanTween.scale(ParentObject.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0,0,1), 0.21f, LeanTweenType.easeInOutQuart);
                    // Hides the actor just before the 0.21 second shrink ends.
                    ParentObject.After(0.20f, delegate () { ParentObject.Visible = false; });
                    TurnsLeft = 5;
                }
            }
            return true;
        }
    }
}
