    /*
     * Models one grid square of a map: its floor and wall values, world-space center, visibility,
     * and the list of actors standing on it. Neighbour queries all go through GetCellFromDirection
     * or the clipped square scan in GetAdjacentCells, and the enemy, empty-cell and random-pick
     * helpers are built on those. AddActor and RemoveActor keep every covered cell's Actors list
     * in step for multi-cell actors, clear both per-cell part caches, and fire the enter and leave
     * events. The Visible setter pushes visibility to the wall skeleton, the actors and the fog
     * manager. CalculateNavigationWeight turns walls, floors, solid actors and occupants into the
     * path cost that FindPath reads.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    namespace QualeVel
    {
        public class Cell
        {
            /// <summary>
            /// Named wall codes. IsOccluding tests the literal 5, which is the same value as
            /// Mirror, so that wall code never blocks sight even though it is nonzero.
            /// </summary>
            public static class WallType { public const int None = 0; public const int Mirror = 5; }
            #region Variables

            /// <summary>
            /// Any positive value counts as blocking in IsWalkable, IsUnoccupied, IsReallyEmpty and
            /// CalculateNavigationWeight, so only zero or negative floors can be entered.
            /// </summary>
            public int Floor;
            /// <summary>
            /// Any nonzero value blocks walking and stops GetSolidCellFromDirection. Positive
            /// values also occlude, except 5.
            /// </summary>
            public int Wall;
            /// <summary>
            /// Column and row of this cell in ParentMap.Cells. Row y grows toward "N" in
            /// GetCellFromDirection.
            /// </summary>
            public int x;
            public int y;
            /// <summary>
            /// Played on the entering player by AddActor, with arguments 0.1f and 0.5f, unless the
            /// static bMutePlayerFootstep is set.
            /// </summary>
            public string FootstepSound = "Footstep Grass";
            /// <summary>
            /// World-space position behind Center. AddActor moves actors here, and particle and
            /// animation placement offsets from it.
            /// </summary>
            public Vector3 _Center;

            /// <summary>
            /// Starts true. Change it only through the Visible setter, so the wall skeleton, the
            /// actors and the fog stay in sync.
            /// </summary>
            private bool _Visible = true;
            /// <summary>
            /// Raised by AddActor, RemoveActor and any real change of Visible. Nothing in this
            /// class lowers it again.
            /// </summary>
            public bool bInvalidateMinimap = true;

            public Map ParentMap;

            public Skeleton WallSkeleton;

            public string StartupObject;
            #endregion

            #region Functions
            /// <summary>
            /// The neighbours come back already shuffled from GetOrdinalAdjacentCells(true), so
            /// taking the first entry gives a random N/E/S/W hostile. It returns null when there is
            /// none.
            /// </summary>
            public Actor GetRandomOrdinalAdjacentEnemy()
            {
                List<Actor> List = this.GetOrdinalAdjacentEnemies();

                if (List == null || List.Count == 0)
                {
                    return null;
                }
                else
                {
                    return List[0];
                }
            }
            /// <summary>
            /// Scans the clipped square of the given Radius, excluding this cell. It tries cells in
            /// shuffled order and returns the first one that is walkable and has no combat actor,
            /// or null.
            /// </summary>
            public Cell GetRandomAdjacentEmptyCell(int Radius = 1)
            {
                List<Cell> List = this.GetAdjacentCells(Radius, false);

                if (List == null || List.Count == 0)
                {
                    return null;
                }
                else
                {
                    foreach (Cell item in Wintellect.PowerCollections.Algorithms.RandomShuffle(List))
                    {
                        if (item.IsWalkable() && item.IsEmpty())
                        {
                            return item;
                        }
                    }

                    return null;
                }
            }
            /// <summary>
            /// Picks a random hostile from the eight neighbours, skipping any whose pPhysics.Size
            /// is above MaxSize. It returns null if the list is empty or every hostile is too
            /// large.
            /// </summary>
            public Actor GetRandomAdjacentEnemy(int MaxSize = 2)
            {
                List<Actor> List = this.GetAdjacentEnemies();

                if (List == null || List.Count == 0)
                {
                    return null;
                }
                else
                {
                    foreach (Actor item in Wintellect.PowerCollections.Algorithms.RandomShuffle(List))
                    {
                        if (item.pPhysics.Size <= MaxSize)
                        {
                            return item;
                        }
                    }

                    return null;
                }
            }
            /// <summary>
            /// Same selection as GetRandomAdjacentEnemy, but bosses are already filtered out by
            /// GetAdjacentNonBossEnemies.
            /// </summary>
            public Actor GetRandomAdjacentNonBossEnemy(int MaxSize = 2)
            {
                List<Actor> List = this.GetAdjacentNonBossEnemies();

                if (List == null || List.Count == 0)
                {
                    return null;
                }
                else
                {
                    foreach (Actor item in Wintellect.PowerCollections.Algorithms.RandomShuffle(List))
                    {
                        if (item.pPhysics.Size <= MaxSize)
                        {
                            return item;
                        }
                    }

                    return null;
                }
            }
            /// <summary>
            /// AddActor registers a multi-cell actor in every cell it covers, so one actor can show
            /// up in several neighbours. The Contains check keeps each actor in the result once.
            /// The order is random because the neighbour list is shuffled.
            /// </summary>
            public List<Actor> GetOrdinalAdjacentEnemies()
            {
                List<Actor> Result = new List<Actor>();

                foreach (Cell item in this.GetOrdinalAdjacentCells(true))
                {
                    // A cell's CombatObject is its first player or Combat-part actor, so any other
                    // actors on that cell are never considered here.
                    if (item.CombatObject != null && item.CombatObject.IsHostile() && !Result.Contains(item.CombatObject))
                    {
                        Result.Add(item.CombatObject);
                    }
                }

                return Result;
            }

            /// <summary>
            /// Covers all eight neighbours, diagonals included, but not this cell itself, because
            /// GetAdjacentCells(1, false) leaves it out.
            /// </summary>
            public List<Actor> GetAdjacentEnemies()
            {
                List<Actor> Result = new List<Actor>();

                foreach (Cell item in this.GetAdjacentCells(1, false))
                {
                    if (item.CombatObject != null && item.CombatObject.IsHostile() && !Result.Contains(item.CombatObject))
                    {
                        Result.Add(item.CombatObject);
                    }
                }

                return Result;
            }
            public List<Actor> GetAdjacentNonBossEnemies()
            {
                List<Actor> Result = new List<Actor>();

                foreach (Cell item in this.GetAdjacentCells(1, false))
                {
                    if (item.CombatObject != null && !item.CombatObject.IsBoss() && item.CombatObject.IsHostile() && !Result.Contains(item.CombatObject))
                    {
                        Result.Add(item.CombatObject);
                    }
                }

                return Result;
            }
            /// <summary>
            /// Collects every neighbour's CombatObject whether hostile or not, de-duplicated the
            /// same way as the enemy lists.
            /// </summary>
            public List<Actor> GetAdjacentActors()
            {
                List<Actor> Result = new List<Actor>();

                foreach (Cell item in this.GetAdjacentCells(1, false))
                {
                    if (item.CombatObject != null && !Result.Contains(item.CombatObject))
                    {
                        Result.Add(item.CombatObject);
                    }
                }

                return Result;
            }

            /// <summary>
            /// GetAdjacentCells with radius 0 returns an empty list, so radius 0 is handled
            /// separately by testing this cell. For larger radii this cell is never a candidate.
            /// "Empty" here means IsUnoccupied, so cells holding only non-combat actors still
            /// qualify.
            /// </summary>
            public Cell GetEmptyCellWithin(int Radius)
            {
                List<Cell> List = this.GetAdjacentCells(Radius, false);
                Cell[] Shuffled = Wintellect.PowerCollections.Algorithms.RandomShuffle<Cell>(List);

                if (Radius == 0)
                {
                    if (this.IsEmpty())
                    {
                        return this;
                    }

                    return null;
                }

                foreach (Cell item in Shuffled)
                {
                    if (item.IsEmpty())
                    {
                        return item;
                    }
                }

                return null;
            }
            /// <summary>
            /// Stricter than GetEmptyCellWithin. IsReallyEmpty needs the Actors list to be empty,
            /// so items or decorations also disqualify a cell.
            /// </summary>
            public Cell GetReallyEmptyCellWithin(int Radius)
            {
                List<Cell> List = this.GetAdjacentCells(Radius, false);
                Cell[] Shuffled = Wintellect.PowerCollections.Algorithms.RandomShuffle<Cell>(List);

                if (Radius == 0)
                {
                    if (this.IsReallyEmpty())
                    {
                        return this;
                    }

                    return null;
                }

                foreach (Cell item in Shuffled)
                {
                    if (item.IsReallyEmpty())
                    {
                        return item;
                    }
                }

                return null;
            }
            /// <summary>
            /// Returns the first shuffled cell within Radius that does not occlude sight, whoever
            /// stands on it. Radius 0 returns this cell unconditionally.
            /// </summary>
            public Cell GetCellWithin(int Radius)
            {
                List<Cell> List = this.GetAdjacentCells(Radius, false);
                Cell[] Shuffled = Wintellect.PowerCollections.Algorithms.RandomShuffle<Cell>(List);

                if (Radius == 0)
                {
                    return this;
                }

                foreach (Cell item in Shuffled)
                {
                    if (!item.IsOccluding())
                    {
                        return item;
                    }
                }

                return null;
            }
            /// <summary>
            /// Returns false only when the player's cell is known and more than 9 cells away,
            /// measured as Chebyshev distance. A player on another map gets the 999999 sentinel
            /// from DistanceTo, which also gives false. With no controller, player or player cell,
            /// the answer is true.
            /// </summary>
            public virtual bool AnimateContents()
            {
                if (AdventureController.Controller != null)
                {
                    if (AdventureController.Controller.Player != null)
                    {
                        if (AdventureController.Controller.Player.CurrentCell != null)
                        {
                            if (this.DistanceTo(AdventureController.Controller.Player.CurrentCell) > 9)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }

            public bool FireEvent(string EventID)
            {
                ActorEvent Event = new ActorEvent(EventID);
                // Iterates over a copy so that handlers can add or remove actors in this cell
                // without invalidating the enumeration. It always returns true.
                List<Actor> Actors = new List<Actor>(this.Actors);
                foreach (Actor item in Actors)
                {
                    item.FireEvent(Event, false);
                }

                return true;
            }

            public bool HasStairs()
            {
                foreach (Actor item in this.Actors)
                {
                    if (item.HasPart("Stairs"))
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// This checks for the Combat part, not IsHostile. Any non-player combatant counts,
            /// friendly ones included.
            /// </summary>
            public bool HasHostile()
            {
                foreach (Actor item in this.Actors)
                {
                    if (item.IsPlayer() == false && item.HasPart("Combat"))
                    {
                        return true;
                    }
                }
                return false;
            }
            public bool HasChest()
            {
                foreach (Actor item in this.Actors)
                {
                    // The part check comes before GetPart, so GetPart<Parts.Chest> is only reached
                    // for actors that have a Chest. Opened chests do not count.
                    if (item.IsPlayer() == false && item.HasPart("Chest") && item.GetPart<Parts.Chest>().Opened == false)
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool HasActorWithPart(string Part)
            {
                foreach (Actor actor in this.Actors)
                {
                    if (actor.HasPart(Part))
                    {
                        return true;
                    }
                }
                return false;
            }
            public bool HasActor(string Blueprint)
            {
                foreach (Actor actor in this.Actors)
                {
                    if (actor.Blueprint == Blueprint)
                    {
                        return true;
                    }
                }
                return false;
            }
            public Vector3 Center
            {
                set
                {
                    this._Center = value;
                }
                get
                {
                    return this._Center;
                }
            }
            /// <summary>
            /// Does nothing when the "Gore" gamestate value is 0; a missing value defaults to 1,
            /// which allows gore. It spawns Amount particles from the cell center toward a random
            /// point below it. Any style other than "chunk" or "droplet" spawns nothing, although
            /// the loop still runs.
            /// </summary>
            public void Bloodsplatter(Color C, int Amount, float Life, float Velocity, float HVelocity, float Gravity, string Splatterstyle = "chunk")
            {
                if (Rules.GetGamestateInt("Gore", 1) == 0)
                {
                    return;
                }

                for (int i = 0; i < Amount; i++)
                {
                    if (Splatterstyle == "chunk")
                    {
                        Particles.ParticleManager.AddGore("BaseAtlas1,splatter" + Rules.Random(1, 5), Life, this.Center, 90, 45,
                        new Vector3(this.Center.x, this.Center.y + Rules.Random(-7000, -4000), 0), Rules.Random(300, 500) * Velocity, 3500, null, C);
                    }
                    else if (Splatterstyle == "droplet")
                    {
                        Particles.ParticleManager.AddGore("BaseAtlas1,splat" + Rules.Random(1, 3) + "grey", Life, this.Center, 90, 45,
                        new Vector3(this.Center.x, this.Center.y + Rules.Random(-7000, -4000), 0), Rules.Random(300, 500) * Velocity, 3500, null, C);
                    }
                }
            }

            public void Bubbles(float Delay = 0)
            {
                // ToArray snapshots the actors, so handlers of the "Bubbles" event may change the
                // cell's contents safely.
                foreach (Actor actor in this.Actors.ToArray())
                {
                    actor.FireEvent("Bubbles");
                }

                this.PlayOneoffAnimation("spells/poison", Delay, new Vector3(0, 0, -50), null, false);
            }

            /// <summary>
            /// Fires "Flames" on a snapshot of the actors, then plays the fire or ice ground
            /// animation. Only the first actor with the "Web" blueprint is destroyed, so a second
            /// web on the same cell survives one call.
            /// </summary>
            public void Flames(float Delay = 0, bool bFrost = false)
            {
                foreach (Actor actor in this.Actors.ToArray())
                {
                    actor.FireEvent("Flames");
                }

                if (bFrost)
                {
                    this.PlayOneoffAnimation("spells/groundice", Delay, new Vector3(0, 0, -50), null, false);
                }
                else
                {
                    this.PlayOneoffAnimation("spells/groundfire", Delay, new Vector3(0, 0, -50), null, false);
                }

                if (this.HasActor("Web"))
                {
                    this.GetActorWithBlueprint("Web").Destroy();
                }
            }

            /// <summary>
            /// Spawns a standalone "Object" actor at Center plus Offset and lets its
            /// AnimationOneshot part play the animation. The actor is never added to this or any
            /// other cell's Actors list.
            /// </summary>
            public void PlayOneoffAnimation(string Animation, float Delay, Vector3 Offset, Action AfterAnimation = null, bool bFlip = false)
            {
                Actor ac = ActorFactory.Factory.CreateObject("Object");
                ac.WorldPosition = this.Center + Offset;
                ac.Visible = true;

                ac.AddPart(new Parts.AnimationOneshot(Animation, Delay, AfterAnimation, false, false));
                if (bFlip)
                {
                    ac.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
                }
            }

            /// <summary>
            /// Cell center with z fixed at 5, whatever the center's own z is.
            /// </summary>
            public Vector3 ParticlePosition
            {
                get
                {
                    return new Vector3(this.Center.x, this.Center.y, 5);
                }
            }

            /// <summary>
            /// Checks run in order and the first match wins. For a size-2 walker the extra cells
            /// checked are the ones AddActor also occupies: east, north (y+1), and north-east. A
            /// wall there costs Max, except that the diagonal returns a flat 100. A non-player
            /// combatant other than the looker costs 99. Ghosts ignore walls and floors. MagicArrow
            /// is blocked only by walls and gets -150 for an occupied cell. Solid-tagged actors
            /// cost Max for everyone.
            /// </summary>
            public int CalculateNavigationWeight(Actor Looker, int Max)
            {
                if (Looker != FindPath.MagicArrow)
                {
                    // Each neighbour test is guarded by a Width or Height bound. Along the top or
                    // right edge those cells are simply skipped rather than treated as blocked.
                    if (Looker.pPhysics.Size == 2)
                    {
                        if (this.x < this.ParentMap.Width - 1 && this.ParentMap.Cells[this.x + 1, this.y].Wall > 0 && !Looker.pPhysics.Ghost)
                        {
                            return Max;
                        }
                        else if (this.x < this.ParentMap.Width - 1 && this.ParentMap.Cells[this.x + 1, this.y].CombatObject != null && this.ParentMap.Cells[this.x + 1, this.y].CombatObject != Looker && !this.ParentMap.Cells[this.x + 1, this.y].CombatObject.IsPlayer())
                        {
                            return 99;
                        }

                        if (this.y < this.ParentMap.Height - 1 && this.ParentMap.Cells[this.x, this.y + 1].Wall > 0 && !Looker.pPhysics.Ghost)
                        {
                            return Max;
                        }
                        else if (this.y < this.ParentMap.Height - 1 && this.ParentMap.Cells[this.x, this.y + 1].CombatObject != null && this.ParentMap.Cells[this.x, this.y + 1].CombatObject != Looker && !this.ParentMap.Cells[this.x, this.y + 1].CombatObject.IsPlayer())
                        {
                            return 99;
                        }

                        if (this.x < this.ParentMap.Width - 1 && this.y < this.ParentMap.Height - 1 && this.ParentMap.Cells[this.x + 1, this.y + 1].Wall > 0 && !Looker.pPhysics.Ghost)
                        {
                            return 100;
                        }
                        else if (this.x < this.ParentMap.Width - 1 && this.y < this.ParentMap.Height - 1 && this.ParentMap.Cells[this.x + 1, this.y + 1].CombatObject != null && this.ParentMap.Cells[this.x + 1, this.y + 1].CombatObject != Looker && !this.ParentMap.Cells[this.x + 1, this.y + 1].CombatObject.IsPlayer())
                        {
                            return 99;
                        }
                    }
                    // Reached only when no size-2 check returned. Positive Floor and positive Wall
                    // both cost Max for non-ghost lookers.
                    if (this.Floor > 0 && !Looker.pPhysics.Ghost)
                    {
                        return Max;
                    }
                    else if (this.Wall > 0 && !Looker.pPhysics.Ghost)
                    {
                        return Max;
                    }
                }
                else
                {
                    if (this.Wall > 0)
                    {
                        return Max;
                    }
                }
                if (this.GetActorWithTag("Solid").Count > 0)
                {
                    return Max;
                }

                // Example: a monster on this cell gives 99 for another monster, but -150 for
                // MagicArrow. The player's own cell always falls through to 0.
                if (this.CombatObject != null && this.CombatObject != Looker && !this.CombatObject.IsPlayer())
                {
                    if (Looker == FindPath.MagicArrow)
                    {
                        return -150;
                    }
                    return 99;
                }
                return 0;
            }

            /// <summary>
            /// The skeleton, bone and actor updates run only when the value actually changes.
            /// WallSkeleton must be non-null at that point. Setting alpha back to 1 on every bone
            /// only happens when the cell becomes visible. FogManager.CellVisChange is called on
            /// every set, even when the value is the same.
            /// </summary>
            public bool Visible
            {
                set
                {
                    if (this._Visible != value)
                    {
                        this.bInvalidateMinimap = true;
                        this.WallSkeleton.Visible = value;
                        if (value)
                        {
                            foreach (Bone item in this.WallSkeleton.Bones)
                            {
                                LeanTween.SetAlpha(item.BoneObject, 1);
                            }
                        }

                        foreach (Actor item in this.Actors)
                        {
                            item.Visible = value;
                            item.pPhysics.Skeleton.PlaySpriterTagAnimation("Animation_Idle");
                        }
                    }
                    this._Visible = value;
                    Parts.FogManager.CellVisChange(this.x, this.y, value);
                }
                get
                {
                    return this._Visible;
                }
            }

            /// <summary>
            /// Clockwise from north-west. QuickGetAdjacentCells, GetFullAdjacentCells and
            /// GetEmptyAdjacentCells visit neighbours in this order.
            /// </summary>
            public static string[] DirectionList = new string[] { "NW", "N", "NE", "E", "SE", "S", "SW", "W" };
            public static string[] DirectionListOrdinalOnly = new string[] { "N", "E", "S", "W" };

            /// <summary>
            /// Scans Actors in insertion order and returns the first actor that is the player or
            /// has a Combat part. When several qualify, the one added to the list earliest wins.
            /// </summary>
            public Actor CombatObject
            {
                get
                {
                    foreach (Actor actor in this.Actors)
                    {
                        if (actor.IsPlayer())
                        {
                            return actor;
                        }
                        else if (actor.HasPart("Combat"))
                        {
                            return actor;
                        }
                    }
                    return null;
                }
            }
            /// <summary>
            /// Larger y counts as north. Example: from (2,2) to (3,5), x grows and y grows, so the
            /// result is "NE". The same cell gives ".", and a null target defaults to "E".
            /// </summary>
            public string GetDirectionFromCell(Cell Target)
            {
                if (Target == null)
                {
                    return "E";
                }

                if (this.x == Target.x)
                {
                    if (this.y == Target.y)
                    {
                        return ".";
                    }
                    else if (this.y < Target.y)
                    {
                        return "N";
                    }
                    else
                    {
                        return "S";
                    }
                }
                else
                if (this.x < Target.x)
                {
                    if (this.y == Target.y)
                    {
                        return "E";
                    }
                    else if (this.y < Target.y)
                    {
                        return "NE";
                    }
                    else
                    {
                        return "SE";
                    }
                }
                else
                {
                    if (this.y == Target.y)
                    {
                        return "W";
                    }
                    else if (this.y < Target.y)
                    {
                        return "NW";
                    }
                    else
                    {
                        return "SW";
                    }
                }
            }

            /// <summary>
            /// Steps up to n times in Direction and stops early at the first cell whose Wall is
            /// nonzero, returning that wall cell. Leaving the map returns the last in-bounds cell.
            /// Example: with a wall two steps east and n = 5, it returns the wall cell.
            /// </summary>
            public virtual Cell GetSolidCellFromDirection(string Direction, int n)
            {
                Cell cell = this;

                for (int i = 0; i < n; i++)
                {
                    Cell cell2 = cell.GetCellFromDirection(Direction);
                    if (cell2 == null)
                    {
                        return cell;
                    }
                    else if (cell2.Wall != 0)
                    {
                        return cell2;
                    }
                    else
                    {
                        cell = cell2;
                    }
                }

                return cell;
            }

            /// <summary>
            /// Like GetSolidCellFromDirection but ignores walls. It returns the cell n steps away,
            /// clamped at the map edge; n of 0 or less returns this cell.
            /// </summary>
            public virtual Cell GetCellFromDirection(string Direction, int n)
            {
                Cell cell = this;

                for (int i = 0; i < n; i++)
                {
                    Cell cell2 = cell.GetCellFromDirection(Direction);
                    if (cell2 == null)
                    {
                        return cell;
                    }
                    else
                    {
                        cell = cell2;
                    }
                }

                return cell;
            }

            /// <summary>
            /// "U", "D" and unrecognised strings leave x and y unchanged, so after the bounds
            /// checks they yield the cell at this cell's own coordinates. Depth is adjusted for "U"
            /// and "D" but not used in the lookup.
            /// </summary>
            public virtual Cell GetCellFromDirection(string Direction)
            {
                int x = this.x;
                int num = this.y;
                int num2 = this.ParentMap.Depth;

                if (Direction == ".")
                {
                    return this;
                }

                if (Direction == "N")
                {
                    num++;
                }
                else if (Direction == "S")
                {
                    num--;
                }
                else if (Direction == "W")
                {
                    x--;
                }
                else if (Direction == "E")
                {
                    x++;
                }
                else if (Direction == "NW")
                {
                    x--;
                    num++;
                }
                else if (Direction == "NE")
                {
                    x++;
                    num++;
                }
                else if (Direction == "SW")
                {
                    x--;
                    num--;
                }
                else if (Direction == "SE")
                {
                    x++;
                    num--;
                }
                else if (Direction == "U")
                {
                    num2--;
                }
                else if (Direction == "D")
                {
                    num2++;
                }

                // Off-map steps return null. Every caller here checks for null before using the
                // result.
                if (x < 0)
                {
                    return null;
                }
                else
                {
                    if (x >= this.ParentMap.Width)
                    {
                        return null;
                    }
                    else
                    {
                        if (num < 0)
                        {
                            return null;
                        }
                        else
                        {
                            if (num >= this.ParentMap.Height)
                            {
                                return null;
                            }
                            else
                            {
                                return this.ParentMap.Cells[x, num];
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Appends, without clearing Return, this cell followed by up to eight in-map
            /// neighbours in DirectionList order.
            /// </summary>
            public void QuickGetAdjacentCells(List<Cell> Return, bool bLocalOnly)
            {
                Return.Add(this);

                foreach (string item in Cell.DirectionList)
                {
                    Cell c = this.GetCellFromDirection(item);
                    if (c != null)
                    {
                        Return.Add(c);
                    }
                }
            }

            /// <summary>
            /// Up to eight neighbours, with no shuffling and no filtering.
            /// </summary>
            public List<Cell> GetFullAdjacentCells()
            {
                List<Cell> list = new List<Cell>();

                foreach (string item in Cell.DirectionList)
                {
                    Cell c = this.GetCellFromDirection(item);
                    if (c != null)
                    {
                        list.Add(c);
                    }
                }

                return list;
            }

            /// <summary>
            /// Gets the 4-neighbors.
            /// </summary>
            /// <returns>The adjacent cells.</returns>
            public List<Cell> GetAdjacentCells()
            {
                // Uses ParentMap.GetCell instead of GetCellFromDirection, and the bounds checks
                // keep corner and edge cells from adding off-map entries.
                List<Cell> list = new List<Cell>();

                if (this.x > 0)
                {
                    list.Add(this.ParentMap.GetCell(this.x - 1, this.y));
                }

                if (this.x < this.ParentMap.Width - 1)
                {
                    list.Add(this.ParentMap.GetCell(this.x + 1, this.y));
                }

                if (this.y > 0)
                {
                    list.Add(this.ParentMap.GetCell(this.x, this.y - 1));
                }

                if (this.y < this.ParentMap.Height - 1)
                {
                    list.Add(this.ParentMap.GetCell(this.x, this.y + 1));
                }

                return list;
            }

            /// <summary>
            /// All the adjacent cells, including diagonal adjencencies
            /// </summary>
            /// <returns>The adjacent cells.</returns>
            public List<Cell> GetAllAdjacentCells()
            {
                // GetAdjacentCells(1, List) adds this cell too, so it is removed afterwards to
                // leave only the neighbours.
                List<Cell> List = new List<Cell>();
                this.GetAdjacentCells(1, List);

                if (List.Contains(this))
                {
                    List.Remove(this);
                }

                return List;
            }
            /// <summary>
            /// All the adjacent cells, including diagonal adjencencies, and this cell
            /// </summary>
            /// <returns>The adjacent cells.</returns>
            public List<Cell> GetAllAdjacentCellsIncludingThis()
            {
                List<Cell> List = new List<Cell>();
                this.GetAdjacentCells(1, List);

                if (!List.Contains(this))
                {
                    List.Add(this);
                }

                return List;
            }

            /// <summary>
            /// Appends the radius square including this cell to Return without clearing it first.
            /// </summary>
            public void GetAdjacentCells(int Radius, List<Cell> Return)
            {
                Return.AddRange(this.GetAdjacentCells(Radius, true));
            }

            public List<Cell> GetOrdinalAdjacentCells(bool bRandom = false)
            {
                List<Cell> Result = new List<Cell>();

                foreach (string item in Cell.DirectionListOrdinalOnly)
                {
                    Cell c = this.GetCellFromDirection(item);
                    if (c != null)
                    {
                        Result.Add(c);
                    }
                }

                // The shuffle produces a fresh array that is copied into a new list, so the
                // unshuffled Result is discarded.
                if (bRandom)
                {
                    Cell[] Shuffled = Wintellect.PowerCollections.Algorithms.RandomShuffle<Cell>(Result);
                    return new List<Cell>(Shuffled);
                }

                return Result;
            }
            /// <summary>
            /// Keeps neighbours that pass IsEmpty, so cells holding non-combat actors still count
            /// as empty.
            /// </summary>
            public List<Cell> GetEmptyAdjacentCells()
            {
                List<Cell> Result = new List<Cell>();

                foreach (string item in Cell.DirectionList)
                {
                    Cell c = this.GetCellFromDirection(item);
                    if (c != null && c.IsEmpty())
                    {
                        Result.Add(c);
                    }
                }

                return Result;
            }

            /// <summary>
            /// Scans the square from x-Radius to x+Radius and y-Radius to y+Radius, clipped to the
            /// map. Example: cell (0,0) with Radius 1 visits (0,0), (0,1), (1,0) and (1,1), and
            /// returns three cells after skipping itself. A Radius of 0 or less yields an empty
            /// list unless bIncludeThis is set.
            /// </summary>
            public List<Cell> GetAdjacentCells(int Radius, bool bIncludeThis = false)
            {
                List<Cell> list = new List<Cell>();

                for (int j = Math.Max(this.x - Radius, 0); j <= this.x + Radius && j <= this.ParentMap.Width - 1; j++)
                {
                    for (int k = Math.Max(this.y - Radius, 0); k <= this.y + Radius && k <= this.ParentMap.Height - 1; k++)
                    {
                        Cell cell = this.ParentMap.GetCell(j, k);
                        if (cell != this)
                        {
                            list.Add(cell);
                        }
                    }
                }

                if (bIncludeThis)
                {
                    // This cell is appended last, after all neighbours, rather than in its scan
                    // position.
                    list.Add(this);
                }

                return list;
            }
            /// <summary>
            /// A null actor, a null pPhysics or a null CurrentCell gives 9999999, ten times the
            /// sentinel used by the cell overloads.
            /// </summary>
            public int DistanceTo(Actor GO)
            {
                if (GO == null)
                {
                    return 9999999;
                }

                if (GO.pPhysics == null)
                {
                    return 9999999;
                }

                if (GO.CurrentCell == null)
                {
                    return 9999999;
                }

                return this.DistanceTo(GO.CurrentCell);
            }
            /// <summary>
            /// Manhattan distance. Example: (1,1) to (4,3) gives 3 + 2 = 5. A null cell or a cell
            /// on another map returns 999999.
            /// </summary>
            public int SumDistanceTo(Cell C)
            {
                if (C == null)
                {
                    return 999999;
                }

                if (C.ParentMap != this.ParentMap)
                {
                    return 999999;
                }

                return Math.Abs(C.x - this.x) + Math.Abs(C.y - this.y);
            }
            /// <summary>
            /// Chebyshev distance, so diagonal steps count as 1. Example: (1,1) to (4,3) gives
            /// max(3, 2) = 3.
            /// </summary>
            public int DistanceTo(Cell C)
            {
                if (C == null)
                {
                    return 999999;
                }

                if (C.ParentMap != this.ParentMap)
                {
                    return 999999;
                }

                return Math.Max(Math.Abs(C.x - this.x), Math.Abs(C.y - this.y));
            }
            public virtual List<Actor> GetActorWithRegisteredEvent(string EventName)
            {
                List<Actor> list = new List<Actor>();

                foreach (Actor actor in this.Actors)
                {
                    if (actor.HasRegisteredEvent(EventName))
                    {
                        list.Add(actor);
                    }
                }

                return list;
            }

            /// <summary>
            /// Appends matches to the caller's list without clearing it, which lets several cells
            /// feed one list.
            /// </summary>
            public virtual void GetActorWithRegisteredEvent(string EventName, List<Actor> list)
            {
                for (int i = 0; i < this.Actors.Count; i++)
                {
                    if (this.Actors[i].HasRegisteredEvent(EventName))
                    {
                        list.Add(this.Actors[i]);
                    }
                }
            }

            public virtual Actor GetActorWithBlueprint(string Blueprint)
            {
                foreach (Actor actor in this.Actors)
                {
                    if (actor.Blueprint == Blueprint)
                    {
                        return actor;
                    }
                }

                return null;
            }
            public virtual List<Actor> GetActorWithTag(string TagName)
            {
                List<Actor> list = new List<Actor>();

                foreach (Actor actor in this.Actors)
                {
                    if (actor.HasTag(TagName))
                    {
                        list.Add(actor);
                    }
                }

                return list;
            }
            public virtual List<Actor> GetActorWithProperty(string PropertyName)
            {
                List<Actor> list = new List<Actor>();

                foreach (Actor actor in this.Actors)
                {
                    if (actor.Property.ContainsKey(PropertyName))
                    {
                        list.Add(actor);
                    }
                }

                return list;
            }

            /// <summary>
            /// Splits both arguments on commas. An actor is kept only if it has none of the
            /// WithoutPart parts. It is added once for every WithPart entry it has, so an actor
            /// with two listed parts appears twice.
            /// </summary>
            public virtual List<Actor> GetActorWithPartWithoutPart(string WithPart, string WithoutPart)
            {
                List<Actor> Actors = null;

                Actors = new List<Actor>();

                foreach (Actor item in this.Actors)
                {
                    foreach (string PartOption in WithPart.Split(','))
                    {

                        if (item.GetPart(PartOption) != null)
                        {
                            bool bBad = true;
                            foreach (string WithoutPartOption in WithoutPart.Split(','))
                            {
                                if (item.HasPart(WithoutPartOption))
                                {
                                    bBad = false;
                                    break;
                                }
                            }
                            if (bBad)
                            {
                                Actors.Add(item);
                            }
                        }
                    }
                }

                return Actors;
            }

            /// <summary>
            /// Results are cached per part name, and the same list instance comes back until
            /// AddActor or RemoveActor clears the cache. A caller that edits the returned list
            /// changes the cached entry too.
            /// </summary>
            public virtual List<Actor> GetActorWithPart(string PartName)
            {
                List<Actor> Actors = null;

                if (this.ActorWithPartCache.TryGetValue(PartName, out Actors))
                {
                    return Actors;
                }

                Actors = new List<Actor>();

                foreach (Actor item in this.Actors)
                {
                    if (item.GetPart(PartName) != null)
                    {
                        Actors.Add(item);
                    }
                }

                this.ActorWithPartCache.Add(PartName, Actors);

                return Actors;
            }

            #region CellExtensions

            public bool IsVisible()
            {
                return this.Visible;
            }

            /// <summary>
            /// Walkable needs no wall, a floor of 0 or less, and no Solid-tagged actor. Combat
            /// occupants do not matter here.
            /// </summary>
            public bool IsWalkable()
            {
                return this.Wall == 0 && this.Floor <= 0 && this.GetActorWithTag("Solid").Count == 0;
            }

            public bool IsOccluding()
            {
                // Wall value 5 is the only nonzero wall that lets sight through.
                if (this.Wall == 5)
                {
                    return false;
                }

                return this.Wall > 0;
            }

            public bool IsGraveyard()
            {
                return false;
            }
            #endregion

            /// <summary>
            /// Moves the map camera to half a unit past the center on x and y, and keeps the
            /// camera's current z.
            /// </summary>
            public void CenterCamera()
            {
                AdventureController.Controller.MapCamera.transform.position = new Vector3(this.Center.x + 0.5f, this.Center.y + 0.5f, AdventureController.Controller.MapCamera.transform.position.z);
            }
            /// <summary>
            /// Only clears the cell through Destroy; the arguments are not applied.
            /// </summary>
            public void Create(byte Floor, byte Wall, int x, int y)
            {
                this.Destroy();
            }

            public void Destroy()
            {
                // Destroys a snapshot of the actors, because actor destruction may remove entries
                // from this list while it is being walked.
                Actor[] tmp = this.Actors.ToArray();
                foreach (Actor actor in tmp)
                {
                    actor.Destroy();
                }

                if (this.WallSkeleton != null)
                {
                    this.WallSkeleton.Destroy();
                }
            }
            public virtual Actor AddActor(string Blueprint)
            {
                return this.AddActor(ActorFactory.Factory.CreateObject(Blueprint));
            }
            public void CalculateVisibilityFromHere()
            {
                // Recomputes map visibility from this cell's coordinates using
                // AdventureController.Visibility as the radius argument. AddActor calls this
                // whenever the player enters.
                this.ParentMap.CalculateVisibility(this.x, this.y, AdventureController.Visibility);
            }
            public virtual Actor AddActor(Actor A)
            {
                // Destroyed or dead actors are returned untouched and are not placed.
                if (A.bDestroyed)
                {
                    return A;
                }
                if (A.Dead)
                {
                    return A;
                }

                this.bInvalidateMinimap = true;
                A.Visible = true;
                int num = 0;
                int num2 = 0;
                int num3 = 0;
                // Optional blueprint tags shift the walk target away from the center.
                // Convert.ToInt32 throws FormatException if a tag is present but not an integer.
                string tag = A.GetBlueprint().GetTag("YCellOffset", string.Empty);
                if (tag != string.Empty)
                {
                    num = Convert.ToInt32(tag);
                }

                string tag2 = A.GetBlueprint().GetTag("XCellOffset", string.Empty);
                if (tag2 != string.Empty)
                {
                    num2 = Convert.ToInt32(tag2);
                }

                string tag3 = A.GetBlueprint().GetTag("ZCellOffset", string.Empty);
                if (tag3 != string.Empty)
                {
                    num3 = Convert.ToInt32(tag3);
                }
                A.WalkTo(new Vector3(this.Center.x + num2, this.Center.y + num, this.Center.z + num3));
                A.CurrentCell = this;
                // Replaces the earlier Visible = true, so an actor placed in a hidden cell ends up
                // hidden.
                A.Visible = this.Visible;
                // Registers the actor in a Size by Size block growing east and north. Example:
                // size 2 at (3,4) covers (3,4), (4,4), (3,5) and (4,5). Each changed cell's part
                // caches are cleared so later lookups see the new actor. Off-map cells are
                // skipped.
                for (int i = this.x; i < this.x + A.pPhysics.Size; i++)
                {
                    for (int j = this.y; j < this.y + A.pPhysics.Size; j++)
                    {
                        Cell cell = this.ParentMap.GetCell(i, j);
                        if (cell != null && !cell.Actors.Contains(A))
                        {
                            cell.Actors.Add(A);
                            cell.ActorWithPartCache.Clear();
                            cell.ObjectsWithPartCache.Clear();
                        }
                    }
                }
                // Snapshot of this cell's actors, which already includes A, taken before events
                // fire so handlers may change the list.
                Actor[] ActorArray = new Actor[this.Actors.Count];
                this.Actors.CopyTo(ActorArray);

                // "PlayerEnteredCell" also reaches the player itself, because the snapshot
                // contains A. Visibility is then recomputed, the footstep plays and the camera
                // recenters, in that order.
                if (A.IsPlayer())
                {
                    foreach (Actor item in ActorArray)
                    {
                        item.FireEvent("PlayerEnteredCell");
                    }
                    this.CalculateVisibilityFromHere();

                    if (!Cell.bMutePlayerFootstep)
                    {
                        A.PlaySound(this.FootstepSound, 0.1f, 0.5f);
                    }

                    A.CenterCamera();
                }

                foreach (Actor item in ActorArray)
                {
                    if (item != A)
                    {
                        item.FireEvent(new ActorEvent("ActorEnteredCell", "Actor", A), false);
                    }
                }


                // A visible size-2 actor also covers the north, east and north-east cells, so
                // those are forced visible to keep its whole footprint on screen.
                if (A.pPhysics != null && A.Visible && A.pPhysics.Size == 2 && A.CurrentCell != null)
                {

                    Cell north = A.CurrentCell.GetCellFromDirection("N");
                    Cell east = A.CurrentCell.GetCellFromDirection("E");
                    Cell northEast = null;

                    if (north != null)
                    {
                        northEast = north.GetCellFromDirection("E");
                    }

                    if (north != null)
                    {
                        north.Visible = true;
                    }

                    if (east != null)
                    {
                        east.Visible = true;
                    }

                    if (northEast != null)
                    {
                        northEast.Visible = true;
                    }
                }

                A.FireEvent("EnteredCell");
                return A;
            }
            /// <summary>
            /// Must be called on the actor's origin cell with the same pPhysics.Size it had when
            /// added, because the footprint is walked from this cell's x and y. A.CurrentCell is
            /// not changed here.
            /// </summary>
            public virtual void RemoveActor(Actor A)
            {
                this.bInvalidateMinimap = true;
                // Non-player actors receive "PlayerLeavingCell" before the player is removed.
                if (A.IsPlayer())
                {
                    foreach (Actor item in this.Actors)
                    {
                        if (item.IsPlayer() == false)
                        {
                            item.FireEvent("PlayerLeavingCell");
                        }
                    }
                }
                for (int i = this.x; i < this.x + A.pPhysics.Size; i++)
                {
                    for (int j = this.y; j < this.y + A.pPhysics.Size; j++)
                    {
                        Cell cell = this.ParentMap.GetCell(i, j);
                        if (cell != null && cell.Actors.Contains(A))
                        {
                            cell.Actors.Remove(A);
                            cell.ActorWithPartCache.Clear();
                            cell.ObjectsWithPartCache.Clear();
                        }
                    }
                }
            }

            /// <summary>
            /// The cell can still hold non-combat actors such as items. IsReallyEmpty is the
            /// variant that requires no actors at all.
            /// </summary>
            public bool IsUnoccupied()
            {
                return this.Wall == 0 && this.CombatObject == null && this.Floor <= 0;
            }

            public bool IsEmpty()
            {
                return this.IsUnoccupied();
            }

            public bool IsReallyEmpty()
            {
                return this.Wall == 0 && this.Actors.Count == 0 && this.Floor <= 0;
            }

            /// <summary>
            /// Same lookup as GetActorWithPart but with its own cache. AddActor and RemoveActor
            /// clear both caches together.
            /// </summary>
            public virtual List<Actor> GetObjectsWithPart(string PartName)
            {
                List<Actor> Actors = null;

                if (this.ObjectsWithPartCache.TryGetValue(PartName, out Actors))
                {
                    return Actors;
                }

                Actors = new List<Actor>();

                foreach (Actor item in this.Actors)
                {
                    if (item.GetPart(PartName) != null)
                    {
                        Actors.Add(item);
                    }
                }

                this.ObjectsWithPartCache.Add(PartName, Actors);

                return Actors;
            }

            private Dictionary<string, List<Actor>> ActorWithPartCache = new Dictionary<string, List<Actor>>();
            private Dictionary<string, List<Actor>> ObjectsWithPartCache = new Dictionary<string, List<Actor>>();
            /// <summary>
            /// Shared by every cell a multi-cell actor covers, so the same Actor can be listed in
            /// up to Size squared cells.
            /// </summary>
            public List<Actor> Actors = new List<Actor>();

            #endregion
            /// <summary>
            /// Static, so setting it silences the player's footstep on entering any cell, not just
            /// this one.
            /// </summary>
            public static bool bMutePlayerFootstep = false;
        }
    }
