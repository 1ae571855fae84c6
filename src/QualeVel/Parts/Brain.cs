/*
 * Turn-by-turn AI for a non-player actor. AITakeAction runs a fixed chain of checks: early exits
 * for dead, idle, disabled or mesmerized actors, a BeforeAITakeAction veto other parts can use,
 * then the Exploding and Sheep special cases. After those come random wandering when there is
 * nothing to chase, scripted moves, fleeing, charging, and finally one pathfinding step toward the
 * closest target. EndTurn arms Exploding and Charger actors through bTriggered, and the next
 * AITakeAction carries the armed action out. Scary and Rage are static, so they act on every Brain
 * at once. Most branches set pPhysics.bActed before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QualeVel.Parts
{
    [Serializable]
    public class Brain : IPart
    {
        /// <summary>
        /// Shared by every Brain. While positive, size-1 actors cannot arm a charge, and
        /// non-tutorial, non-boss actors take the flee branch.
        /// </summary>
        [NonSerialized]
        public static int Scary;

        /// <summary>
        /// Shared by every Brain. While positive, GetTargets skips the player and takes every other
        /// combat object as a target whatever its hostility, and non-boss actors that did not flee
        /// show the feared effect.
        /// </summary>
        [NonSerialized]
        public static int Rage;

        /// <summary>
        /// Values tested here: Idle, Exploding, Sheep, Wanders, Frog, Skirmish, Coward, Charger and
        /// CowardlyCharger. Any other value, such as Default, takes only the generic path.
        /// </summary>
        public string Behavior = "Default";

        /// <summary>
        /// Copied into ChargeDelay each time a charge ends.
        /// </summary>
        public int ChargeCooldown = 3;

        /// <summary>
        /// Radius of the target scan, and the largest distance to the player at which the actor
        /// still pathfinds. It is reset to 9 on every turn that gets past that distance check.
        /// </summary>
        public int VisionRadius = 9;

        /// <summary>
        /// Each character is one direction, used from the front, one per turn. "NNE" moves N and
        /// leaves "NE".
        /// </summary>
        public string ScriptedMovement;

        public bool bSeen;

        /// <summary>
        /// When set and no charge is armed, the actor loses one turn and the flag clears.
        /// </summary>
        public bool bAttackSurpressed;

        /// <summary>
        /// Armed state: an Exploding actor blows up on its next action, and a charger charges along
        /// ChargeDirection.
        /// </summary>
        public bool bTriggered;

        /// <summary>
        /// Flee turns left, decremented once per flee step. Skirmish sets it to 1 and
        /// CowardlyCharger to 4 during a charge.
        /// </summary>
        public int Fleeing;

        /// <summary>
        /// While positive, charges cannot arm and each AI turn is skipped, reducing the value by
        /// one.
        /// </summary>
        public int Waiting;

        private int _Mesmerized;

        /// <summary>
        /// Calls to CheckCharge left to refuse; each refused call decrements it.
        /// </summary>
        public int ChargeDelay;

        /// <summary>
        /// While positive, the actor skips every AI turn; nothing in this class reduces it.
        /// </summary>
        public int Disabled;

        /// <summary>
        /// The setter keeps a named overlay bone in step with the value. A positive value disarms
        /// any pending charge and adds the mesmerize effect once. Zero or less removes the overlay.
        /// The value is stored even when there is no skeleton to update.
        /// </summary>
        public int Mesmerized
        {
            get
            {
                return _Mesmerized;
            }
            set
            {
                _Mesmerized = value;

                if (ParentObject == null || ParentObject.pPhysics == null || ParentObject.pPhysics.Skeleton == null)
                    return;

                if (_Mesmerized > 0)
                {
                    bTriggered = false;

                    if (ParentObject.pPhysics.Skeleton.HasNamedBone("Mesoveraly") == false)
                    {
                        ParentObject.pPhysics.Skeleton.PlaySpriterAnimationOnNamedBone("Mesoveraly", "spells/mesmerize_effect");
                        ParentObject.pPhysics.Skeleton.NamedBones["Mesoveraly"].Offset = new Vector3(0, 48, -24);
                    }
                }
                else
                {
                    if (ParentObject.pPhysics.Skeleton.HasNamedBone("Mesoveraly"))
                    {
                        ParentObject.pPhysics.Skeleton.DestroyNamedBone("Mesoveraly");
                    }
                }
            }
        }

        /// <summary>
        /// Set to N, S, E or W by CheckCharge and read when the charge runs.
        /// </summary>
        public string ChargeDirection = String.Empty;

        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "AITakeAction");
            Object.RegisterPartEvent(this, "Seen");
            Object.RegisterPartEvent(this, "EndTurn");
            Object.RegisterPartEvent(this, "AfterAttacked");
        }

        /// <summary>
        /// Returns true only when it arms a charge this call; an already armed actor returns false.
        /// Hostile actors scan only the one direction toward a visible, non-adjacent player in the
        /// same row or column who is not Enthralling. Non-hostile actors skip those player checks
        /// through the IsHostile() == false guards and scan all four directions.
        /// </summary>
        public bool CheckCharge()
        {
            // Frightened or fleeing size-1 actors drop any armed charge and go back to idle.
            // Larger actors skip this check.
            if (Scary > 0 || Fleeing > 0)
            {
                if (ParentObject.pPhysics.Size <= 1)
                {
                    if (bTriggered == true)
                    {
                        ParentObject.pPhysics.Skeleton.PlaySpriterTagAnimation("Animation_Idle");
                        bTriggered = false;
                    }
                    return false;
                }
            }
            // This returns before the ChargeDelay countdown, so the delay does not tick while the
            // actor is waiting.
            if (Waiting > 0)
                return false;

            if (ChargeDelay > 0)
            {
                ChargeDelay -= 1;
                return false;
            }
            if (bTriggered == false && ParentObject.CurrentCell != null && Player.CurrentCell != null)
            {
                if (ParentObject.IsHostile() == false || ParentObject.CurrentCell.x == Player.CurrentCell.x || ParentObject.CurrentCell.y == Player.CurrentCell.y)
                {
                    if (ParentObject.IsHostile() == false || ParentObject.CurrentCell.DistanceTo(Player.CurrentCell) > 1)
                    {
                        if (ParentObject.IsHostile() == false || Player.HasEffect("Hidden") == false)
                        {
                            if (ParentObject.IsHostile() == false || Player.HasEffect("Enthralling") == false)
                            {
                                if (ParentObject.HasEffect("Cocooned") == false && ParentObject.HasEffect("Enthralled") == false)
                                {
                                    string Directions = string.Empty;
                                    if (ParentObject.IsHostile())
                                    {
                                        Directions = String.Empty;
                                        // Higher y counts as north and higher x as east. An actor
                                        // at y 2 with the player at y 5 gets "N".
                                        if (ParentObject.CurrentCell.x == Player.CurrentCell.x)
                                        {
                                            Directions = "S";
                                            if (ParentObject.CurrentCell.y < Player.CurrentCell.y)
                                            {
                                                Directions = "N";
                                            }
                                        }
                                        else if (ParentObject.CurrentCell.y == Player.CurrentCell.y)
                                        {
                                            Directions = "W";
                                            if (ParentObject.CurrentCell.x < Player.CurrentCell.x)
                                            {
                                                Directions = "E";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Directions = "N,S,E,W";
                                    }

                                    ChargeDirection = string.Empty;
                                    if (Directions != string.Empty)
                                    {
                                        foreach (string Direction in Directions.Split(','))
                                        {
                                            Cell Start = ParentObject.CurrentCell.GetCellFromDirection(Direction);
                                            bool Hit = false;
                                            while (Start != null)
                                            {
                                                if (Start.IsWalkable() == false)
                                                    break;
                                                if (Start == null)
                                                    break;
                                                // Cells with IsVisible false stop the scan only for
                                                // non-hostile actors.
                                                if (Start != null & (ParentObject.IsHostile() == false && Start.IsVisible() == false))
                                                    break;
                                                // A hit is any combat object whose hostility differs
                                                // from this actor's; walls and unwalkable cells end
                                                // the scan without one.
                                                if (Start != null && Start.CombatObject != null && Start.CombatObject.IsHostile() != ParentObject.IsHostile())
                                                {
                                                    Hit = true;
                                                    break;
                                                }

                                                Start = Start.GetCellFromDirection(Direction);
                                            }

                                            if (Hit == true)
                                            {
                                                ChargeDirection = Direction;
                                                bTriggered = true;
                                                // On Savage, bActed stays unset, so arming does not
                                                // use up the actor's turn.
                                                if (AdventureController.CurrentDifficulty != AdventureController.DungeonDifficulty.Savage)
                                                {
                                                    ParentObject.pPhysics.bActed = true;
                                                }
                                                if (ParentObject.HasTag("Animation_Angry") == false)
                                                {
                                                    ParentObject.pPhysics.Skeleton.ColorRemap = new Color(1, 0, 0, 1);
                                                }
                                                else
                                                {
                                                    ParentObject.pPhysics.Skeleton.PlaySpriterTagAnimation("Animation_Angry");
                                                }
                                                ParentObject.PlaySound("Snort");
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scans the cells returned by GetAdjacentCells(VisionRadius). The visibility filter
        /// applies only when the owner is the player. A blueprint matching the Hunts tag is always
        /// taken. The player is taken only by hostile actors. Other actors are taken when their
        /// hostility differs or Rage is active. While Rage is active the player is never taken, not
        /// even as a Hunts match.
        /// </summary>
        private List<Actor> GetTargets()
        {
            List<Actor> Result = new List<Actor>();
            List<Cell> Cells = ParentObject.CurrentCell.GetAdjacentCells(VisionRadius);
            bool hostile = ParentObject.IsHostile();

            string Hunts = null;

            if (ParentObject.HasTag("Hunts"))
            {
                Hunts = ParentObject.GetBlueprint().GetTag("Hunts");
            }

            foreach (Cell C in Cells)
            {
                if (C.Visible || ParentObject.IsPlayer() == false)
                {
                    if (C.CombatObject != null)
                    {
                        if (Rage > 0 && C.CombatObject.IsPlayer())
                            continue;

                        if (C.CombatObject.Blueprint == Hunts)
                        {
                            Result.Add(C.CombatObject);
                        }
                        else if (C.CombatObject.IsPlayer())
                        {
                            if (hostile)
                            {
                                Result.Add(C.CombatObject);
                            }
                        }
                        else
                        {
                            if (C.CombatObject.IsHostile() != hostile || Rage > 0)
                            {
                                Result.Add(C.CombatObject);
                            }
                        }
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Here "adjacent" means within the owner's physical Size in cells, so a size-2 actor
        /// counts targets two cells away. Actors without a cell are ignored.
        /// </summary>
        public bool AdjacentToAny(List<Actor> Actors)
        {
            foreach (Actor A in Actors)
            {
                if (A.CurrentCell != null && A.CellDistanceTo(ParentObject) <= ParentObject.pPhysics.Size)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The strict less-than keeps the earliest actor among equal distances. Actors 999 or more
        /// cells away are never picked, and an empty list gives null.
        /// </summary>
        public Actor GetClosest(List<Actor> Actors)
        {
            int CellCount = 999;

            Actor Result = null;

            foreach (Actor A in Actors)
            {
                if (A.CurrentCell != null && A.CellDistanceTo(ParentObject) < CellCount)
                {
                    Result = A;
                    CellCount = A.CellDistanceTo(ParentObject);
                }
            }

            return Result;
        }

        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "EndTurn")
            {
                // An Exploding actor arms at the end of any turn in which the player is in an
                // adjacent cell: it tints red, shakes and sets bActed. The blast happens on its
                // next AITakeAction.
                if (Behavior == "Exploding" && bTriggered == false)
                {
                    foreach (Cell C in ParentObject.CurrentCell.GetAdjacentCells())
                    {
                        if (C != null && C.CombatObject != null && C.CombatObject.IsPlayer())
                        {
                            bTriggered = true;
                            ParentObject.pPhysics.bActed = true;
                            ParentObject.pPhysics.Skeleton.ColorRemap = new Color(1, 0, 0, 1);
                            iTween.ShakeScale((ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).BoneObject, new Vector3(0.1f, 0.1f, 0), 1f);
                            ParentObject.PlaySound("Snort");
                            return true;
                        }
                    }
                }
                // Plain Chargers also call CheckCharge from AITakeAction, so ChargeDelay can drop
                // by two per round.
                if (Behavior == "Charger")
                {
                    CheckCharge();
                }
            }

            if (E.ID == "AfterAttacked")
            {
                // Any attack ends mesmerize; the setter also removes the overlay.
                Mesmerized = 0;

                return true;
            }

            if (E.ID == "AITakeAction")
            {
                if (ParentObject.Dead || ParentObject.CurrentCell == null || Behavior == "Idle")
                {
                    ParentObject.pPhysics.bActed = true;
                    return true;
                }

                if (Disabled > 0)
                {
                    ParentObject.pPhysics.bActed = true;
                    return true;
                }

                // Each turn spent mesmerized lowers the count by one: 3 costs three turns.
                if (Mesmerized > 0)
                {
                    Mesmerized -= 1;
                    ParentObject.pPhysics.bActed = true;
                    return true;
                }

                // Any part can veto the rest of this turn by returning false from
                // BeforeAITakeAction, as BossMushroom does. This handler still returns true.
                if (ParentObject.FireEvent("BeforeAITakeAction") == false)
                {
                    return true;
                }

                if (Behavior == "Exploding")
                {
                    // The armed blast deals 2 damage to each combat object in an adjacent cell,
                    // the player included, then destroys the exploder.
                    if (bTriggered == true)
                    {
                        SoundManager.PlaySound("Bang");
                        ParentObject.pPhysics.bActed = true;
                        foreach (Cell C in ParentObject.CurrentCell.GetAdjacentCells())
                        {
                            if (C != null && C.CombatObject != null)
                            {
                                C.CombatObject.GetPart<Combat>().Health -= 2;
                            }
                        }
                        ParentObject.Destroy();
                        return true;
                    }
                }

                // Sheep always use their turn and never reach targeting. They step east while the
                // player is within 2 and they are west of column 31. At column 31 or beyond, with
                // the player adjacent, they spin, shrink and leave through a doorway.
                if (Behavior == "Sheep")
                {
                    ParentObject.pPhysics.bActed = true;
                    if (ParentObject.CurrentCell.x >= 31 && ParentObject.CellDistanceTo(Player) > 1)
                    {

                    }
                    else if (ParentObject.CellDistanceTo(Player) <= 2 && ParentObject.CurrentCell.x < 31)
                    {
                        ParentObject.FireEvent(new ActorEvent("CommandMove", "Direction", "E"));
                    }
                    if (ParentObject.CurrentCell.x >= 31 && ParentObject.CellDistanceTo(Player) <= 1)
                    {
                        iTween.RotateBy((ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).BoneObject, new Vector3(0, 0, 1), 1.5f);
                        LeanTween.scale((ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).BoneObject, new Vector3(0, 0, 0), 1.5f);
                        ViewEffects.Doorway(ParentObject, false);
                        ParentObject.Destroy();
                    }
                    return true;
                }
                if (bAttackSurpressed && bTriggered == false)
                {
                    ParentObject.pPhysics.bActed = true;
                    bAttackSurpressed = false;
                    return true;
                }

                List<Actor> Targets = GetTargets();

                // With no targets, Wanders behaviour, a cocooned or hidden player, or a Frog not
                // touching any target, the actor moves only if Rules.Random(1, 4) returns more
                // than 3. It moves one random cardinal step into an unoccupied cell, and the turn
                // ends either way.
                if (Targets.Count == 0 || Behavior == "Wanders" || Player.HasEffect("Cocooned") || Player.HasEffect("Hidden") || ((Behavior == "Frog" && !AdjacentToAny(Targets))))
                {
                    if (Rules.Random(1, 4) > 3)
                    {
                        string randDir = Rules.GetRandomCardinalDirection();
                        Cell temp = ParentObject.CurrentCell.GetCellFromDirection(randDir);
                        if (temp != null && temp.IsUnoccupied())
                            ParentObject.FireEvent(new ActorEvent("CommandMove", "Direction", randDir));
                    }
                    ParentObject.pPhysics.bActed = true;
                    return true;
                }

                // This runs only after the wander check, so scripted moves are used only while
                // there are targets.
                if (!string.IsNullOrEmpty(ScriptedMovement) && ScriptedMovement.Length > 0)
                {
                    var Direction = "" + ScriptedMovement[0];
                    ScriptedMovement = ScriptedMovement.Substring(1);
                    ParentObject.FireEvent(new ActorEvent("CommandMove", "Direction", Direction));
                    ParentObject.pPhysics.bActed = true;
                    return true;
                }

                if (Behavior == "Skirmish" && ParentObject.DistanceTo(Player) <= 2)
                {
                    Fleeing = 1;
                }

                bool Fled = false;

                // Fleeing paths to the player and steps the opposite way of the first step, if
                // that cell is walkable. Tutorial blueprints and bosses skip it. If no move set
                // bActed, Fled lets the turn continue to charging and approach.
                if (Fleeing > 0 || Scary > 0 || Behavior == "Coward")
                {
                    if (ParentObject.Blueprint.Contains("Tutorial") == false && !ParentObject.IsBoss())
                    {
                        if (Scary > 0 && !ParentObject.pPhysics.Skeleton.HasNamedBone("Feared"))
                        {
                            ParentObject.pPhysics.Skeleton.PlayStatusEffect("spells/feared");
                        }

                        FindPath FleePath = new FindPath();
                        FleePath.PerformPathfind2(ParentObject.CurrentCell.ParentMap, ParentObject.CurrentCell.x, ParentObject.CurrentCell.y, Player.CurrentCell.x, Player.CurrentCell.y, ParentObject);

                        if (FleePath.Directions.Count > 0)
                        {
                            var MoveCell = ParentObject.CurrentCell.GetCellFromDirection(Rules.GetOppositeDirection(FleePath.Directions[0]));
                            if (MoveCell != null && MoveCell.IsWalkable())
                            {
                                ParentObject.FireEvent(new ActorEvent("CommandMove", "Direction", Rules.GetOppositeDirection(FleePath.Directions[0])));
                            }
                        }
                        if (Fleeing > 0)
                        {
                            Fleeing -= 1;
                        }
                        if (ParentObject.pPhysics.bActed == true)
                        {
                            return true;
                        }
                        Fled = true;
                    }
                }

                // Rage shows the feared effect on non-boss actors that did not flee; otherwise any
                // bone named "spells/feared" is removed.
                if (!Fled)
                {
                    if (Rage > 0 && !ParentObject.IsBoss())
                    {
                        if (!ParentObject.pPhysics.Skeleton.HasNamedBone("Feared"))
                        {
                            ParentObject.pPhysics.Skeleton.PlayStatusEffect("spells/feared");
                        }
                    }
                    else
                    {
                        if (ParentObject.pPhysics.Skeleton.HasNamedBone("spells/feared"))
                        {
                            ParentObject.pPhysics.Skeleton.DestroyNamedBone("spells/feared");
                        }
                    }
                }

                // When CheckCharge arms this turn, the turn ends. An actor armed on an earlier
                // turn clears bTriggered and charges.
                if (Behavior == "Charger" || Behavior == "CowardlyCharger")
                {
                    if (CheckCharge())
                    {
                        return true;
                    }
                    if (bTriggered == true)
                    {
                        bTriggered = false;
                        if (ParentObject.HasTag("Animation_Angry") == false)
                            ParentObject.pPhysics.Skeleton.ColorRemap = new Color(1, 1, 1, 1);

                        // N raises y, S lowers it, E raises x and W lowers it, matching the naming
                        // in CheckCharge.
                        int xdir = 0, ydir = 0;
                        if (ChargeDirection == "S")
                        {
                            ydir = -1;
                        }

                        if (ChargeDirection == "N")
                        {
                            ydir = 1;
                        }

                        if (ChargeDirection == "E")
                        {
                            xdir = 1;
                        }

                        if (ChargeDirection == "W")
                        {
                            xdir = -1;
                        }

                        if (ChargeDirection.Contains("E"))
                        {
                            ParentObject.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
                        }
                        else if (ChargeDirection.Contains("W"))
                        {
                            ParentObject.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Unflipped;
                        }

                        int x = ParentObject.CurrentCell.x + xdir, y = ParentObject.CurrentCell.y + ydir;
                        Cell OldCell = ParentObject.CurrentCell;
                        bool hit = false;

                        // Steps outward from the adjacent cell until it meets a combat object, a
                        // cell whose Wall is not '\0', or the actor's own death. Charging N from
                        // (5,5) toward a wall at (5,9) checks y 6 to 9 and lands on (5,8).
                        while (true)
                        {
                            if (ParentObject.CurrentCell.ParentMap.GetCell(x, y).CombatObject != null)
                            {
                                ParentObject.pPhysics.bActed = true;
                                ParentObject.Visible = true;

                                hit = true;
                            }
                            else if (ParentObject.CurrentCell.ParentMap.GetCell(x, y).Wall != '\0')
                            {
                                hit = true;
                            }

                            // A pumpkin bomb on the path bursts, and a still-living charger moves
                            // onto its cell before the checks go on.
                            if (ParentObject.CurrentCell.ParentMap.GetCell(x, y).HasActorWithPart("PumpkinBomb"))
                            {
                                var Cell = ParentObject.CurrentCell.ParentMap.GetCell(x, y);
                                Cell.GetActorWithPart("PumpkinBomb")[0].GetPart<PumpkinBomb>().Burst();
                                if (ParentObject.bDestroyed == false && ParentObject.Dead == false)
                                {
                                    ParentObject.CurrentCell.RemoveActor(ParentObject);
                                    Cell.AddActor(ParentObject);

                                }
                            }
                            if (ParentObject.bDestroyed || ParentObject.Dead)
                                hit = true;
                            if (hit == true)
                            {
                                ChargeDelay = ChargeCooldown;
                                ParentObject.PlaySound("Goatfolk_Charge_3");

                                // The actor lands in the last cell before the obstacle, and the
                                // cooldown is restarted.
                                ParentObject.CurrentCell.ParentMap.GetCell(x - xdir, y - ydir).AddActor(ParentObject);

                                if (ParentObject.HasTag("Animation_Charge") && ParentObject.CurrentCell.ParentMap.GetCell(x, y).CombatObject != null)
                                {
                                    ParentObject.pPhysics.AttackActor(ParentObject.CurrentCell.ParentMap.GetCell(x, y).CombatObject);
                                }

                                // The charge animation stretches the move to 0.35 seconds and goes
                                // back to idle afterward. HurryWalkSpeed is the travelled distance
                                // divided by that time, so the slide finishes with the animation.
                                float wait = 0.25f;
                                if (ParentObject.HasTag("Animation_Charge"))
                                {
                                    var Anim = ParentObject.PlaySpriterTagAnimation("Animation_Charge");
                                    if (Anim != null && Anim.Animation != null)
                                    {
                                        wait = 0.35f;
                                        ParentObject.After(0.35f, delegate
                                        {
                                            if (ParentObject.Dead == false && ParentObject.bDestroyed == false)
                                                ParentObject.PlaySpriterTagAnimation("Animation_Idle");
                                        });
                                    }
                                }
                                else
                                {
                                    if (ParentObject.Dead == false && ParentObject.bDestroyed == false)
                                        ParentObject.pPhysics.AttackActor(ParentObject.CurrentCell.ParentMap.GetCell(x, y).CombatObject);
                                }
                                ParentObject.pPhysics.HurryWalkSpeed = Vector3.Distance(OldCell.Center, ParentObject.CurrentCell.ParentMap.GetCell(x - xdir, y - ydir).Center) / wait;
                                ParentObject.pPhysics.bActed = true;

                                ParentObject.FireEvent("AfterCharge");
                                ParentObject.Visible = true;

                                ParentObject.FireEvent("AfterCharge");
                                return true;
                            }

                            x += xdir;
                            y += ydir;

                            // Set on every empty cell passed, so a CowardlyCharger that moved at
                            // least one cell flees for 4 turns afterward.
                            if (Behavior == "CowardlyCharger")
                                Fleeing = 4;
                        }
                    }
                }

                // Distance to the player, not to the target, decides whether the actor acts at
                // all.
                if (ParentObject.CellDistanceTo(Player) > VisionRadius)
                {
                    ParentObject.pPhysics.bActed = true;
                    return true;
                }

                VisionRadius = 9;

                // An actor next to the player while the player is Enthralling, or while it is
                // itself Enthralled, gives up its turn.
                if (Player.CellDistanceTo(ParentObject) == 1)
                {
                    if (Player.HasEffect("Enthralling") || ParentObject.HasEffect("Enthralled"))
                    {
                        ParentObject.pPhysics.bActed = true;
                        return true;
                    }
                }

                if (Waiting > 0)
                {
                    Waiting--;
                    ParentObject.pPhysics.bActed = true;
                    return true;
                }

                Actor Closest = GetClosest(Targets);

                if (Closest == null)
                {
                    ParentObject.pPhysics.bActed = true;
                    return true;
                }

                // Actors larger than size 1 pass an extra true flag to the pathfinder and always
                // set bActed. Size-1 actors set it only when no path exists and otherwise leave
                // the turn to the CommandMove handling.
                if (ParentObject.pPhysics.Size > 1)
                {
                    FindPath p = new FindPath();
                    p.PerformPathfind2(ParentObject.CurrentCell.ParentMap, ParentObject.CurrentCell.x, ParentObject.CurrentCell.y, Closest.CurrentCell.x, Closest.CurrentCell.y, ParentObject, true);
                    if (p.Directions.Count > 0)
                    {
                        ParentObject.FireEvent(new ActorEvent("CommandMove", "Direction", p.Directions[0]));
                        ParentObject.pPhysics.bActed = true;
                    }
                    else
                    {
                        ParentObject.pPhysics.bActed = true;
                    }
                }
                else
                {
                    FindPath p = new FindPath();
                    p.PerformPathfind2(ParentObject.CurrentCell.ParentMap, ParentObject.CurrentCell.x, ParentObject.CurrentCell.y, Closest.CurrentCell.x, Closest.CurrentCell.y, ParentObject);
                    if (p.Directions.Count > 0)
                    {
                        ParentObject.FireEvent(new ActorEvent("CommandMove", "Direction", p.Directions[0]));
                    }
                    else
                    {
                        ParentObject.pPhysics.bActed = true;
                    }
                }
                return true;
            }
            if (E.ID == "Seen")
            {
                // Seeing the actor adds it to the controller's active actors.
                AdventureController.Controller.AddActiveActor(ParentObject);
                return true;
            }
            return true;
        }
    }
}
