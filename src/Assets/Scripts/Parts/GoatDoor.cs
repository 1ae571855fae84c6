/*
 * Makes a door actor that spawns monsters from difficulty-based encounter tables on a turn
 * countdown, then closes itself. After ShimmerDelay seconds in a cell, it adds a GoatDoorShimmer
 * actor once, and on entering a cell it adds itself to the controller's active actors. Each
 * BeginTurn counts Delay down. At zero, the door spawns into a random empty adjacent cell, rerolls
 * Delay and spends one of MaxSpawns. When MaxSpawns runs out, or the player bumps it, it removes
 * the shimmer, leaves its cell and is destroyed when the close animation ends.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using QualeVel.Parts;
using Wintellect.PowerCollections;

namespace QualeVel.Parts {
    public class GoatDoor : IPart
    {
        public float ShimmerDelay = 1.4f;
        bool bShimmer = false;
        public string EasySpawnTable = "GoatDoor_EASY";
        public string HardSpawnTable = "GoatDoor_HARD";
        public string SavageSpawnTable = "GoatDoor_SAVAGE";
        /// <summary>
        /// Counts countdown expiries, not spawned actors, so it drops even when no adjacent cell
        /// was empty.
        /// </summary>
        public int MaxSpawns = 5;
        /// <summary>
        /// With the starting value 2, the first spawn comes on the second BeginTurn.
        /// </summary>
        public int Delay = 2;
        /// <summary>
        /// Dice string passed to Rules.Roll to set each new Delay.
        /// </summary>
        public string DelayIncrement = "5";
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "PlayerBumpingCell");
            Object.RegisterPartEvent(this, "EnteredCell");
            Object.RegisterPartEvent(this, "BeginTurn");
        }
        public override void Update()
        {
            if (!bShimmer)
            {
                if (ParentObject.CurrentCell != null)
                {
                    ShimmerDelay -= Time.deltaTime;
                    if (ShimmerDelay <= 0f)
                    {
                        Actor actor = ParentObject.CurrentCell.AddActor("GoatDoorShimmer");
                        bShimmer = true;
                    }
                }
            }
        }
        public override bool FireEvent(ActorEvent E)
        {

            if (E.ID == "BeginTurn")
            {
                if (ParentObject.CurrentCell != null)
                {
                    Delay--;
                    if (Delay <= 0)
                    {
                        Cell[] Cells = ParentObject.CurrentCell.GetAdjacentCells(1).RandomShuffle();
                        foreach (Cell Cell in Cells)
                        {
                            if (Cell.IsReallyEmpty())
                            {
                                string BodyArea;
                                // Savage and Hard each use their own table, and any other
                                // difficulty uses the easy one. Only the first generated entry is
                                // used, and "*Random" is replaced by
                                // AdventureController.GetRandomMonster.
                                if (Rules.GetDifficulty() == "Savage")
                                {
                                    BodyArea = EncounterManager.Generate(SavageSpawnTable)[0];
                                }
                                else if  (Rules.GetDifficulty() == "Hard")
                                {
                                    BodyArea = EncounterManager.Generate(HardSpawnTable)[0];
                                }
                                else
                                {
                                    BodyArea = EncounterManager.Generate(EasySpawnTable)[0];
                                }
                                if (BodyArea == "*Random")
                                {
                                    BodyArea = AdventureController.GetRandomMonster();
                                }
                                Actor SpawnedActor = Cell.AddActor(BodyArea);
                                {
                                    // The spawned actor is told to walk to the door and then back
                                    // to its cell, with HurryWalkSpeed 75 set before the return
                                    // leg, while it scales up from zero.
                                    Vector3 OriginalPos = SpawnedActor.WorldPosition;
                                    SpawnedActor.WalkTo(ParentObject.WorldPosition);
                                    SpawnedActor.pPhysics.HurryWalkSpeed = 75;
                                    SpawnedActor.WalkTo(OriginalPos);

                                    LeanTween.scalefrom(SpawnedActor.pPhysics.Skeleton.SkeletonRoot, new Vector3(0, 0, 1), 0.5f);
                                    SpawnedActor.PlaySound("teleport");
                                }
                                break;
                            }
                        }
                        Delay = Rules.Roll(DelayIncrement);
                        MaxSpawns--;
                        if (MaxSpawns <= 0)
                        {
                            // Re-enters FireEvent with PlayerBumpingCell, so running out of spawns
                            // closes the door the same way a bump does.
                            FireEvent(new ActorEvent("PlayerBumpingCell"));
                        }
                    }
                }
            }
            else if (E.ID == "EnteredCell")
            {
                AdventureController.Controller.AddActiveActor(ParentObject);
            }
            else if (E.ID == "PlayerBumpingCell")
            {
                // Looks for the shimmer only in the door's own cell.
                Actor MrShimmer = ParentObject.CurrentCell.GetActorWithBlueprint("GoatDoorShimmer");
                if (MrShimmer != null)
                {
                    MrShimmer.Destroy();
                }
                ParentObject.pPhysics.Skeleton.PlaySpriterAnimation("dungeon exit/door_close", delegate
                {
                    ParentObject.Destroy();
                });
                // The door leaves its cell at once while the close animation plays; the actor is
                // destroyed only when the animation callback runs.
                ParentObject.CurrentCell.RemoveActor(ParentObject);
                ParentObject.CurrentCell = null;
                return false;
            }
            return true;
        }
    }
}
