/*
 * Makes its actor periodically summon another actor into an adjacent empty cell in place of its
 * normal AI action. On each BeforeAITakeAction while placed, Delay counts down unless the player
 * has the Hidden effect. At zero, the actor plays its melee animation, spawns the Object
 * blueprint, and ends its turn.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using QualeVel.Parts;
using Wintellect.PowerCollections;

namespace QualeVel.Parts {
    public class DoorWizard : IPart
    {
        public string Object = "GoatDoor";
        public int Delay = 5;
        public int DelayIncrement = 5;
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "BeforeAITakeAction");
        }
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "BeforeAITakeAction")
            {
                if (ParentObject.CurrentCell != null)
                {
                    {
                        // A missing player also lets the countdown run.
                        if(Player == null || !Player.HasEffect("Hidden"))
                        {
                            Delay--;
                        }
                        if (Delay <= 0)
                        {
                            // Adjacent cells are shuffled so the spawn spot is random. Delay is
                            // reset to DelayIncrement, offset by Rules.Random(-1, 1), even when no
                            // cell was empty and nothing spawned.
                            Cell[] Cells = ParentObject.CurrentCell.GetAdjacentCells(1).RandomShuffle();
                            foreach (Cell Cell in Cells)
                            {
                                if (Cell.IsReallyEmpty())
                                {
                                    ParentObject.PlaySpriterTagAnimation("Animation_Melee");
                                    Actor SpawnedActor = Cell.AddActor(Object);
                                    SpawnedActor.PlaySound("teleport");
                                    break;
                                }
                            }
                            Delay = DelayIncrement + Rules.Random(-1, 1);
                            ParentObject.pPhysics.bActed = true;
                            return false;//End the wizard's turn early
                        }
                    }
                }
            }
            
            return true;
        }
    }
}
