/*
 * Gives an actor its position, skeleton animation, walking motion, melee attacks and handling of
 * the "CommandMove" event. Register links the skeleton to the actor and subscribes to
 * "CommandMove". FireEvent then runs a move in order: vetoes first, then facing, then any selected
 * stamina ability, then whatever occupies the destination cells, and finally the actual step,
 * including slime slipping. The AttackActor overloads all end in one method: it fires veto events
 * and plays the strike animation, then uses ParentObject.After to apply damage when the hit lands.
 * Update advances the root bone's animation and eases the actor toward the walk target each frame,
 * while the bMoved and bActed flags record what the actor did this turn.
 */
using QualeVel;
using System;
using System.Collections.Generic;
using System.Linq;
using QualeVel.Particles;
using UnityEngine;
using System.Globalization;

namespace QualeVel.Parts
{
    public class ActorPhysics : IPart
    {
        /// <summary>
        /// Edge length of the actor's square footprint in cells; FireEvent collects moves for every
        /// cell from CurrentCell.x/y up to x/y + Size - 1, so a Size of 2 covers four cells.
        /// </summary>
        public int Size = 1;
        /// <summary>
        /// Register sets this skeleton's ParentActor, and the Position setter moves it along with
        /// the actor.
        /// </summary>
        public Skeleton Skeleton = new Skeleton();
        /// <summary>
        /// Backing value for Position; in this file it is written only through the Position setter,
        /// which also moves the skeleton and the game object.
        /// </summary>
        public Vector3 _Position = new Vector3(0, 0, 0);
        public float Opacity = 1;
        /// <summary>
        /// When true, an unwalkable destination cell does not block the move in FireEvent.
        /// </summary>
        public bool Ghost;
        /// <summary>
        /// Units per second; Update multiplies it by Time.deltaTime to get the step for each frame.
        /// </summary>
        public float WalkSpeed = 500;
        public int Stun;
        /// <summary>
        /// Set to true by FireEvent when the actor steps into a new cell, and on the player when it
        /// swaps places with a non-hostile actor.
        /// </summary>
        public bool bMoved = false;
        public bool bWaited = false;
        public bool _bActed;
        /// <summary>
        /// When nonzero, Update uses it in place of WalkSpeed; it is reset to 0 when the walk
        /// target is reached.
        /// </summary>
        public float HurryWalkSpeed = 0;
        /// <summary>
        /// Point the actor is easing toward; it is written only through the WalkTarget setter.
        /// </summary>
        private Vector3 _WalkTarget = new Vector3(0, 0, 0);
        public string AttackSound = "Splat";
        /// <summary>
        /// True from the moment a walk target is set until Update sees the actor arrive.
        /// </summary>
        private bool bWalking = false;
        /// <summary>
        /// One-shot flag: the next WalkTarget assignment clears it and skips starting the walk
        /// animation.
        /// </summary>
        public bool SurpressWalkAnimation;

        /// <summary>
        /// Update advances the root bone once every AnimationFrameskip calls. With 3, the counter
        /// goes 1→2→3 and the third call updates the bone and resets the counter to 1; with 1,
        /// every call updates.
        /// </summary>
        public int AnimationFrameskip = 1;
        private int AnimationFramecount = 1;

        /// <summary>
        /// Marks that the actor has used its turn; move, swap, ability and attack paths in
        /// FireEvent set it to true.
        /// </summary>
        public bool bActed
        {
            get
            {
                return _bActed;
            }
            set
            {
                _bActed = value;
            }
        }

        /// <summary>
        /// Writes go through Position, so the skeleton and transform follow and a dead actor is not
        /// moved.
        /// </summary>
        public float Positionx
        {
            get
            {
                return _Position.x;
            }
            set
            {
                Position = new Vector3(value, _Position.y, _Position.z);
            }
        }

        public float Positiony
        {
            get
            {
                return _Position.y;
            }
            set
            {
                Position = new Vector3(_Position.x, value, _Position.z);
            }
        }

        /// <summary>
        /// Single point that keeps _Position, the skeleton and the game object's transform in step.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return _Position;
            }
            set
            {
                // A dead actor's position is frozen: the assignment is dropped rather than
                // applied.
                if (ParentObject.Dead)
                {
                    return;
                }
                _Position = new Vector3(value.x, value.y, value.z);
                Skeleton.SetPosition(value);
                ParentObject.GO.transform.position = value;
            }
        }

        /// <summary>
        /// Drops z, giving the actor's x and y on the map plane.
        /// </summary>
        public Vector2 Position2D
        {
            get
            {
                return new Vector2(_Position.x, Position.y);
            }
        }

        /// <summary>
        /// Write-only property that starts a smooth walk; Update does the actual motion.
        /// </summary>
        public Vector3 WalkTarget
        {
            set
            {
                // An actor still at the origin is treated as not yet placed, so it snaps straight
                // to the target instead of walking there from (0,0,0).
                if (Position == new Vector3(0, 0, 0))
                {
                    _WalkTarget = value;
                    Position = value;
                }
                else
                {
                    // When a new target arrives mid-walk, the actor snaps to the old target first,
                    // so each walk starts from a finished cell position.
                    if (bWalking)
                    {
                        Position = _WalkTarget;
                    }
                    _WalkTarget = value;
                    bWalking = true;
                    // The suppress flag is consumed here, so it affects only a single walk.
                    if (SurpressWalkAnimation)
                    {
                        SurpressWalkAnimation = false;
                    }
                    else
                    {
                        // The walk animation is started only if the current one does not already
                        // contain "WALK" in any letter case. No animation is started when
                        // CurrentAnimation is null.
                        if (ParentObject.CurrentAnimation != null && !ParentObject.CurrentAnimation.ToUpper().Contains("WALK"))
                        {
                            ParentObject.pPhysics.Skeleton.PlaySpriterTagAnimation("Animation_Walk", null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Snaps to the target but leaves bWalking set; on the next Update, MoveTowards finds no
        /// distance left, ends the walk and clears HurryWalkSpeed.
        /// </summary>
        public void HurryWalk()
        {
            Position = _WalkTarget;

        }

        /// <summary>
        /// Subscribing to "CommandMove" is what routes movement commands into FireEvent below.
        /// </summary>
        public override void Register(Actor Object)
        {
            Skeleton.ParentActor = Object;
            Object.RegisterPartEvent(this, "CommandMove");
        }

        /// <summary>
        /// Runs when a melee hit lands. A PoisonMelee attacker either lengthens an existing
        /// Poisoned effect by one or applies Poisoned(2). The result of the "OnMeleeHit" event is
        /// returned, and a false result makes AttackActor skip the damage.
        /// </summary>
        public bool OnMeleeHit(Actor CombatObject)
        {
            if (ParentObject.HasPart("PoisonMelee"))
            {
                if (CombatObject.HasEffect("Poisoned"))
                {
                    CombatObject.GetEffect("Poisoned").Duration++;
                }
                else
                {
                    CombatObject.ApplyEffect(new Poisoned(2));
                }
            }
            return ParentObject.FireEvent(new ActorEvent("OnMeleeHit", "Target", CombatObject));
        }

        /// <summary>
        /// For the player, the selected ability supplies DamageMod; every other actor passes -1000.
        /// In both cases the attack uses the default "*Animation_Melee" lookup.
        /// </summary>
        public void AttackActor(BaseAdventuringAbility Ability, Actor CombatObject)
        {
            if (IsPlayer())
            {
                AttackActor(Ability, CombatObject, AdventureController.Controller.SelectedAbility.GetDamageModifier(), "*Animation_Melee", string.Empty);
            }
            else
            {
                AttackActor(Ability, CombatObject, -1000, "*Animation_Melee", string.Empty);
            }

        }

        /// <summary>
        /// For a non-player this forwards to the DamageMod overload, so the Animation argument is
        /// not passed on and "*Animation_Melee" is used instead.
        /// </summary>
        public void AttackActor(Actor CombatObject, string Animation = "")
        {
            if (IsPlayer())
            {
                AttackActor(null, CombatObject, AdventureController.Controller.SelectedAbility.GetDamageModifier(), Animation, string.Empty);
            }
            else
            {
                AttackActor(CombatObject, -1000, string.Empty);
            }
        }

        /// <summary>
        /// Uses no ability and the default melee animation lookup, passing DamageMod and DamageType
        /// through.
        /// </summary>
        public void AttackActor(Actor CombatObject, int DamageMod, string DamageType = "")
        {
            AttackActor(null, CombatObject, DamageMod, "*Animation_Melee", DamageType);
        }

        /// <summary>
        /// Same split as the other overloads, but forwards both Animation and DamageType for
        /// players and non-players alike.
        /// </summary>
        public void AttackActor(Actor CombatObject, string Animation, string DamageType)
        {
            if (IsPlayer())
            {
                AttackActor(null, CombatObject, AdventureController.Controller.SelectedAbility.GetDamageModifier(), Animation, DamageType);
            }
            else
            {
                AttackActor(null, CombatObject, -1000, Animation, DamageType);
            }
        }

        /// <summary>
        /// Core attack. Targets that are null, dead or destroyed are ignored. The three veto checks
        /// are all evaluated, and the animation still plays when one of them fails; only the
        /// delayed damage step is skipped.
        /// </summary>
        public void AttackActor(BaseAdventuringAbility Ability, Actor CombatObject, int DamageMod, string Animation = "*Animation_Melee", string DamageType = "", int BonusDamage = 0)
        {
            if (CombatObject == null || CombatObject.Dead || CombatObject.bDestroyed)
            {
                return;
            }
            bool bAttackExecuted = true;
            string Sound = AttackSound;
            float AnimationLength = 0f;
            // The direction is captured now, before the delay, and later passed to
            // Ability.AfterAttack.
            string Direction = ParentObject.CurrentCell.GetDirectionFromCell(CombatObject.CurrentCell);
            if (!CombatObject.FireEvent(new ActorEvent("BeforeBeingAttacked", "Attacker", ParentObject)))
            {
                bAttackExecuted = false;
            }
            if (!ParentObject.FireEvent(new ActorEvent("BeforeAttack", "Target", CombatObject)))
            {
                bAttackExecuted = false;
            }
            if (Ability != null && !Ability.BeforeAttack(CombatObject))
            {
                bAttackExecuted = false;
            }
            // A leading '*' means the name is indirect. A BasicMeleeOverride property wins;
            // otherwise the blueprint tag named by the rest is used, for example
            // "*Animation_Melee" becomes the value of tag "Animation_Melee"; if neither exists
            // there is no animation. A name without '*', such as "blockhead/pichfork_doublestab",
            // is played as given.
            if (!string.IsNullOrEmpty(Animation))
            {
                string OriginalAnimationName = Animation;
                if (Animation[0] == '*')
                {
                    Animation = Animation.Substring(1);
                    if (ParentObject.HasProperty("BasicMeleeOverride"))
                    {
                        Animation = ParentObject.GetProperty("BasicMeleeOverride", string.Empty);
                    }
                    else if (ParentObject.GetBlueprint().HasTag(Animation))
                    {
                        Animation = ParentObject.GetBlueprint().Tags[Animation];
                    }
                    else
                    {
                        Animation = null;
                    }
                }
                if (!string.IsNullOrEmpty(Animation))
                {
                    // Sets when the hit lands: the animation length in milliseconds converted to
                    // seconds, minus 0.1 s plus any HitTimeOffset tag. A 600 ms animation with no
                    // tag gives 0.6 - 0.1 = 0.5 s.
                    float HitTimeOffset = 0.1f;
                    if (ParentObject.GetBlueprint().HasTag("HitTimeOffset"))
                    {
                        HitTimeOffset += Convert.ToSingle(ParentObject.GetBlueprint().GetTag("HitTimeOffset", string.Empty), CultureInfo.InvariantCulture);
                    }
                    AnimationLength = (SpriterAnimationManager.GetAnimation(Animation).Length) / 1000f - HitTimeOffset;
                    bool bSwapWeapon = false;
                    SpriterAnimationBone.ImageRemapEntry Original = null;
                    // A player with the Archer class whose skeleton remaps the pitchfork image
                    // swaps both pitchfork images to a dagger for this melee swing. The
                    // animation's completion callback restores both keys to the entry the first
                    // key held before the swap.
                    if (ParentObject.IsPlayer() && OriginalAnimationName.Contains("Animation_Melee") && PickClassView.SelectedClass == "Archer" && ParentObject.pPhysics.Skeleton.ImageRemap.ContainsKey("blockhead_animation,blockhead_weapons_pitchfork"))
                    {
                        bSwapWeapon = true;
                        Original = ParentObject.pPhysics.Skeleton.ImageRemap["blockhead_animation,blockhead_weapons_pitchfork"];
                        ParentObject.pPhysics.Skeleton.ImageRemap["blockhead_animation,blockhead_weapons_pitchfork"] = new SpriterAnimationBone.ImageRemapEntry("BaseItemAtlas1,dagger_1");
                        ParentObject.pPhysics.Skeleton.ImageRemap["blockhead_animation,pitchfork_stab"] = new SpriterAnimationBone.ImageRemapEntry("BaseItemAtlas1,dagger_1");
                    }
                    ParentObject.pPhysics.Skeleton.PlaySpriterAnimation(Animation, delegate
                    {
                        if (bSwapWeapon)
                        {
                            ParentObject.pPhysics.Skeleton.ImageRemap["blockhead_animation,blockhead_weapons_pitchfork"] = Original;
                            ParentObject.pPhysics.Skeleton.ImageRemap["blockhead_animation,pitchfork_stab"] = Original;
                        }
                    });
                    // A negative result, from an animation shorter than the offset, is clamped so
                    // the hit lands at once.
                    if (AnimationLength < 0f)
                    {
                        AnimationLength = 0;
                    }
                }
            }
            if (!bAttackExecuted)
            {
                return;
            }
            // Everything below runs AnimationLength seconds later, so damage, sounds and
            // after-events line up with the strike frame rather than the start of the swing.
            ParentObject.After(AnimationLength, delegate
            {
                int play = 0;
                int LowDamage = 0;
                int HighDamage = 0;
                // A non-player attacker with a PlayerHealOnDamage roll heals the player by the
                // rolled amount when it is above zero, and sends four particles from the
                // attacker's cell to the player.
                if (!IsPlayer() && !string.IsNullOrEmpty(ParentObject.GetPart<Combat>().PlayerHealOnDamage))
                {
                    int HealAmount = Rules.Roll(ParentObject.GetPart<Combat>().PlayerHealOnDamage);
                    if (HealAmount > 0)
                    {
                        Player.GetPart<Combat>().Health += HealAmount;
                        Player.PlaySound("slurp");
                        for (int i = 0; i < 4; i++)
                        {
                            ParticleManager.AddSpliner("BaseAtlas1,splat" + Rules.Random(1, 3) + "grey", new Vector3(ParentObject.CurrentCell.Center.x, ParentObject.CurrentCell.Center.y + 32, 5), new Vector3(Player.pPhysics.Position.x, Player.pPhysics.Position.y + 32, 5), 0.35f + Rules.Random(1, 10) / 50f, null, 1f, null, new Color(0.722f, 0.074f, 0.203f, 1f));
                        }
                    }
                }
                ParentObject.PlaySound(Sound);
                // Damage range source: the player uses its class range when no ability is given,
                // otherwise the ability's range; other actors use their Combat part's LowDamage
                // and HighDamage.
                if (IsPlayer())
                {
                    if (Ability == null)
                    {
                        LowDamage = AdventureController.Controller.PlayerClass.GetLowerDamage();
                        HighDamage = AdventureController.Controller.PlayerClass.GetUpperDamage();
                    }
                    else
                    {
                        LowDamage = Ability.GetLowerDamage();
                        HighDamage = Ability.GetUpperDamage();
                    }
                }
                else
                {
                    LowDamage = ParentObject.GetPart<Combat>().LowDamage;
                    HighDamage = ParentObject.GetPart<Combat>().HighDamage;
                }
                // BonusDamage is added after the roll and the total is floored at 0, so a negative
                // bonus can cancel a hit but never heal.
                play = Rules.Random(LowDamage, HighDamage) + BonusDamage;
                if (play < 0)
                {
                    play = 0;
                }
                // The attack sound has already played, but a false OnMeleeHit result stops
                // everything else, including the damage and every after-event.
                if (!OnMeleeHit(CombatObject))
                {
                    return;
                }
                if (play > 0)
                {
                    // BeforeDealDamage listeners can rewrite the "Damage" parameter; health is
                    // reduced by whatever value is left after the event, not by the raw roll.
                    ActorEvent actorEvent = ActorEvent.New("BeforeDealDamage");
                    actorEvent.AddParameter("Target", CombatObject);
                    actorEvent.AddParameter("Damage", play);
                    actorEvent.AddParameter("DamageType", DamageType);
                    ParentObject.FireEvent(actorEvent);
                    CombatObject.GetPart<Combat>().Health -= actorEvent.GetParameter<int>("Damage");
                }
                if (play > 0)
                {
                    ParentObject.FireEvent(new ActorEvent("AfterDealDamage", "Target", CombatObject));
                }
                // The selected ability's OnAfterAttack receives the rolled value, which is 0 when
                // nothing was dealt.
                if (ParentObject.IsPlayer() && AdventureController.Controller.SelectedAbility != null)
                {
                    AdventureController.Controller.SelectedAbility.OnAfterAttack(play);
                }
                if (Ability != null)
                {
                    Ability.AfterAttack(CombatObject, Direction);
                }
                // Only attacks whose DamageType contains "Basic" raise AfterBasicAttack;
                // AfterAttack and AfterAttacked fire for every hit that got past OnMeleeHit.
                if (DamageType.Contains("Basic"))
                {
                    ParentObject.FireEvent(new ActorEvent("AfterBasicAttack", "Target", CombatObject));
                }
                ParentObject.FireEvent(new ActorEvent("AfterAttack", "Target", CombatObject));
                CombatObject.FireEvent(new ActorEvent("AfterAttacked", "Attacker", ParentObject));
                // Shielded targets reflect a share of the rolled damage, not the event-modified
                // amount, back to the attacker, truncated to an int: 5 damage × 0.5 return = 2.5,
                // so 2 damage.
                if (play > 0 && CombatObject.HasEffect("Shielded"))
                {
                    Shielded effect = CombatObject.GetEffect("Shielded") as Shielded;
                    effect.FireEvent(new ActorEvent("ShieldProc"));
                    if (effect.DamageReturn > 0f)
                    {
                        ParentObject.GetPart<Combat>().Health -= (int)(play * effect.DamageReturn);
                    }
                }
            });

        }

        /// <summary>
        /// Animates only actors with at least one bone that are visible and either have no cell or
        /// a cell that animates its contents.
        /// </summary>
        public override void Update()
        {
            if (Skeleton != null && Skeleton.Bones.Count > 0 && ParentObject.Visible)
            {
                if (ParentObject.CurrentCell == null || ParentObject.CurrentCell.AnimateContents())
                {
                    if (AnimationFramecount < AnimationFrameskip)
                    {
                        AnimationFramecount++;
                    }
                    else
                    {
                        AnimationFramecount = 1;
                        // Only the first bone is updated directly; it is cast to
                        // SpriterAnimationBone and skipped if it is some other kind.
                        SpriterAnimationBone Bone = Skeleton.Bones[0] as SpriterAnimationBone;
                        if (Bone != null)
                        {
                            Bone.Update();
                        }
                    }
                }
            }

            // Each frame moves by speed × frame time toward the target, for example 500 × 0.02 s =
            // 10 units. MoveTowards stops exactly on the target once the remaining distance is
            // less than a step, so the distance check then ends the walk.
            if (bWalking)
            {
                float walkspeed = WalkSpeed;
                if (HurryWalkSpeed != 0)
                {
                    walkspeed = HurryWalkSpeed;
                }
                ParentObject.SetPosition(Vector3.MoveTowards(Position, _WalkTarget, walkspeed * Time.deltaTime));
                if (Vector3.Distance(_Position, _WalkTarget) <= 0)
                {
                    Position = _WalkTarget;
                    bWalking = false;
                    HurryWalkSpeed = 0;
                }
                // The camera follows the player on every frame of a walk, not just at arrival.
                if (ParentObject.IsPlayer())
                {
                    ParentObject.CenterCamera();
                }
            }
        }



        /// <summary>
        /// Handles "CommandMove". It returns false when the move is vetoed, and true once the
        /// command has been used up by an ability, an attack, an interaction or an entering-cell
        /// veto.
        /// </summary>
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "CommandMove")
            {
                // The player's current view gets the first chance to veto the direction, and the
                // actor's BeforeMove event gets the second.
                if (ParentObject.IsPlayer() && !ViewManager.Manager.CurrentView.OnMove(E.GetParameter("Direction") as string))
                {
                    return false;
                }
                if (!ParentObject.FireEvent("BeforeMove"))
                {
                    return false;
                }
                // A move attempt that passes both vetoes always breaks a Cocooned effect, even if
                // the actor then fails to move.
                if (this.ParentObject.HasEffect("Cocooned"))
                {
                    this.ParentObject.RemoveEffect("Cocooned");
                }
                string Direction = E.GetParameter("Direction") as string;
                // Player and PlayerFlip actors are flipped when moving west, while other actors
                // are flipped when moving east. Directions with neither E nor W leave the facing
                // unchanged.
                if (((ParentObject.IsPlayer() || ParentObject.HasTag("PlayerFlip")) && Direction.Contains("W")) || (!ParentObject.IsPlayer() && !ParentObject.HasTag("PlayerFlip") && Direction.Contains("E")))
                {
                    ParentObject.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
                }
                else if (((ParentObject.IsPlayer() || ParentObject.HasTag("PlayerFlip")) && Direction.Contains("E")) || (!ParentObject.IsPlayer() && !ParentObject.HasTag("PlayerFlip") && Direction.Contains("W")))
                {
                    ParentObject.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Unflipped;
                }
                // A selected ability can use up the move; returning true here counts the command
                // as handled with no step taken.
                if (ParentObject.IsPlayer() && AdventureController.Controller.SelectedAbility != null && !AdventureController.Controller.SelectedAbility.OnBeforeMove(Direction))
                {
                    return true;
                }
                // Stamina abilities are tried only while the player has stamina. Each one falls
                // through to a normal move when it finds no target.
                if (ParentObject.IsPlayer() && AdventureController.Controller.Stamina > 0)
                {
                    // PitchforkPoke attacks whatever combat object is in the target cell for 1
                    // stamina and ends the player's turn.
                    if (AdventureController.Controller.PlayerClass.AbilitiesByCommand.ContainsKey("PitchforkPoke") && AdventureController.Controller.PlayerClass.AbilitiesByCommand["PitchforkPoke"].IsSelected)
                    {
                        Cell cell = ParentObject.CurrentCell.GetCellFromDirection(Direction);
                        bool bAbilityExecuted = false;
                        if (cell != null)
                        {
                            if (cell.CombatObject != null)
                            {
                                bAbilityExecuted = true;
                                AttackActor(cell.CombatObject, "blockhead/pichfork_doublestab");
                            }
                        }
                        if (bAbilityExecuted)
                        {
                            AdventureController.Controller.Stamina -= 1;
                            ParentObject.pPhysics.bActed = true;
                            return true;
                        }
                    }
                    // VampireBite attacks with the ability and the "Vampric" damage type. The 2
                    // health is granted at once, before the delayed hit resolves.
                    if (AdventureController.Controller.PlayerClass.AbilitiesByCommand.ContainsKey("VampireBite") && AdventureController.Controller.PlayerClass.AbilitiesByCommand["VampireBite"].IsSelected)
                    {
                        Cell cell = ParentObject.CurrentCell.GetCellFromDirection(Direction);
                        Actor Combat = null;
                        if (cell != null)
                        {
                            if (cell.CombatObject != null)
                            {
                                Combat = cell.CombatObject;
                                AttackActor(AdventureController.Controller.PlayerClass.AbilitiesByCommand["VampireBite"], Combat, 0, "blockhead/pichfork_doublestab", "Vampric");
                            }
                        }
                        if (Combat != null)
                        {
                            AdventureController.Controller.Stamina -= 1;
                            ParentObject.GetPart<Combat>().Health += 2;
                            ParentObject.pPhysics.bActed = true;
                            return true;
                        }
                    }
                    // Cleave triggers only when the target cell holds a non-player combat object.
                    // It then queues every combat object in the cells returned by
                    // GetFullAdjacentCells, and the meleerange loop of 1 runs once.
                    if (AdventureController.Controller.PlayerClass.AbilitiesByCommand.ContainsKey("Cleave") && AdventureController.Controller.PlayerClass.AbilitiesByCommand["Cleave"].IsSelected)
                    {
                        bool bAbilityExecuted = false;
                        Cell cell = ParentObject.CurrentCell.GetCellFromDirection(Direction);
                        int meleerange = 1;
                        List<Actor> AttackList = new List<Actor>();
                        if (cell != null)
                        {
                            if (cell.CombatObject != null)
                            {
                                if (!cell.CombatObject.IsPlayer())
                                {
                                    for (int i = 0; i < meleerange; i++)
                                    {
                                        foreach (Cell SurroundingCells in ParentObject.CurrentCell.GetFullAdjacentCells())
                                        {
                                            if (SurroundingCells != null)
                                            {
                                                if (SurroundingCells.CombatObject != null)
                                                {
                                                    bAbilityExecuted = true;
                                                    AttackList.Add(SurroundingCells.CombatObject);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        foreach (Actor item in AttackList)
                        {
                            item.PlaySound("Splat");
                            // A null animation means each target is hit with no swing of its own;
                            // the single cleave animation below plays once for the whole attack.
                            this.AttackActor(item, null);
                        }
                        if (bAbilityExecuted)
                        {
                            AdventureController.Controller.Stamina -= AdventureController.Controller.PlayerClass.AbilitiesByCommand["Cleave"].GetStaminaCost();
                            ParentObject.pPhysics.bActed = true;
                            ParentObject.PlaySound("cleave");
                            ParentObject.PlaySpriterAnimation("blockhead/warrior_cleave");
                            return true;
                        }
                    }
                }
                // Gathers the cell each footprint cell would move into. A Size 2 actor at (3,4)
                // moving E collects the E neighbours of (3,4), (3,5), (4,4) and (4,5), which can
                // include cells the actor already covers.
                List<Cell> Cells = new List<Cell>();
                for (int i = ParentObject.CurrentCell.x; i < ParentObject.CurrentCell.x + ParentObject.pPhysics.Size; i++)
                {
                    for (int j = ParentObject.CurrentCell.y; j < ParentObject.CurrentCell.y + ParentObject.pPhysics.Size; j++)
                    {

                        Cell NewCell = ParentObject.CurrentCell.ParentMap.GetCell(i, j).GetCellFromDirection(Direction);
                        if (NewCell != null)
                        {
                            Cells.Add(NewCell);
                        }

                    }
                }
                // True means the actor will still be placed into the destination after this scan;
                // any bump, attack or interaction that uses up the move sets it to false.
                bool bSkipAddingActor = true;
                // Any exception while checking the destination cells is swallowed, and the code
                // goes on to the placement step with whatever value the flag holds at that point.
                try
                {
                    foreach (Cell NewCell in Cells)
                    {
                        if (NewCell != null)
                        {
                            // Iterates over a copy, because the handlers below destroy actors and
                            // add actors to cells during the loop.
                            List<Actor> Actors = new List<Actor>(NewCell.Actors);
                            foreach (Actor i in Actors)
                            {
                                // If the cell holds a combat object other than the mover, the
                                // first pass handles it and breaks, so no other actor in that cell
                                // gets entering events.
                                Actor CombatObject = NewCell.CombatObject;
                                if (CombatObject != null && ParentObject != CombatObject)
                                {
                                    // While Brain.Rage is active, a non-boss that runs into the
                                    // player just spends its turn without attacking.
                                    if (Brain.Rage > 0 && CombatObject.IsPlayer() && !this.ParentObject.IsBoss())
                                    {
                                        ParentObject.pPhysics.bActed = true;
                                    }
                                    else if (ParentObject.IsPlayer() && !CombatObject.IsHostile())
                                    {
                                        Cell tempCell = ParentObject.CurrentCell;
                                        Cell tempCell2 = CombatObject.CurrentCell;
                                        CombatObject.CurrentCell.RemoveActor(CombatObject);
                                        tempCell2.AddActor(ParentObject);
                                        tempCell.AddActor(CombatObject);
                                        Player.pPhysics.bActed = true;
                                        Player.pPhysics.bMoved = true;
                                    }
                                    else if (!ParentObject.IsPlayer() && !ParentObject.IsHostile() && CombatObject.IsPlayer())
                                    {
                                        ParentObject.pPhysics.bActed = true;
                                    }
                                    else if (ParentObject.IsPlayer() || (!ParentObject.IsPlayer() && Brain.Rage > 0 && !this.ParentObject.IsBoss()) || (!ParentObject.IsPlayer() && (CombatObject.IsPlayer() || CombatObject.IsHostile() != this.ParentObject.IsHostile() || this.ParentObject.GetBlueprint().GetTag("Hunts", string.Empty) == CombatObject.Blueprint)))
                                    {
                                        if (ParentObject.IsPlayer())
                                        {
                                            // Player basic attacks are wrapped by the selected
                                            // ability's before and after hooks around the attack
                                            // call.
                                            AdventureController.Controller.SelectedAbility.BeforeBasicAttack(CombatObject, Direction);
                                            AttackActor(AdventureController.Controller.SelectedAbility, CombatObject);

                                            AdventureController.Controller.SelectedAbility.AfterBasicAttack(CombatObject, Direction);
                                        }
                                        else if (!(CombatObject.IsPlayer() && Brain.Scary > 0 && !this.ParentObject.IsBoss()))
                                        {
                                            AttackActor(CombatObject, string.Empty);
                                        }
                                    }
                                    // Every combat-object case ends the scan of this cell with the
                                    // actor left in place.
                                    bSkipAddingActor = false;
                                    break;
                                }
                                // The player's PlayerEnteringCell and every mover's
                                // ActorEnteringCell can veto entry. The command then counts as
                                // handled without a step.
                                if (ParentObject.IsPlayer() && !i.FireEvent(new ActorEvent("PlayerEnteringCell", "Actor", ParentObject)))
                                {
                                    return true;
                                }
                                if (!i.FireEvent(new ActorEvent("ActorEnteringCell", "Actor", ParentObject)))
                                {
                                    return true;
                                }
                                // The tutorial exit puts the player on the door, fades a black
                                // background in over 3 seconds and starts the doorway effect.
                                if (i.Blueprint == "TutorialExitDoor" && ParentObject.IsPlayer())
                                {
                                    ParentObject.SetPosition(i.WorldPosition);
                                    NewCell.AddActor(ParentObject);
                                    ViewManager.Manager[("Blank")].AddControl("ViewBackground", new ViewBackground("AdventureUIAtlas1,Background_Black", 0, 1));
                                    ViewManager.Manager.SetView("Blank");
                                    ViewManager.Manager.CurrentView.InternalLayout(false);
                                    ViewManager.Manager[("Blank")]["ViewBackground"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1, 1, 1, 0);
                                    LeanTween.alpha(ViewManager.Manager[("Blank")]["ViewBackground"].Elements["ButtonFace"], 1, 3);
                                    ViewManager.Manager[("Blank")]["ViewBackground"].Elements.Clear();
                                    AdventureController.Controller.bUsingDoor = true;
                                    ViewEffects.Doorway(ParentObject);
                                    return true;
                                }
                                if (i.Blueprint == "ExitDoor" && ParentObject.IsPlayer())
                                {
                                    // Reaching the exit records a win unless the dungeon result is
                                    // already Fled.
                                    if (((DungeonCompleteView)ViewManager.Manager[("DungeonComplete")]).bWon != DungeonFinishState.Fled)
                                    {
                                        ((DungeonCompleteView)ViewManager.Manager[("DungeonComplete")]).bWon = DungeonFinishState.Won;
                                    }
                                    ParentObject.SetPosition(i.WorldPosition);
                                    NewCell.AddActor(ParentObject);
                                    AdventureController.Controller.bUsingDoor = true;
                                    ViewEffects.Doorway(ParentObject);
                                    return true;
                                }

                                // Stairs request the next map instead of moving the player into
                                // the cell.
                                if (i.HasPart("Stairs") && ParentObject.IsPlayer())
                                {
                                    AdventureController.Controller.bLoadNextMap = true;
                                    ParentObject.CenterCamera();
                                    bSkipAddingActor = false;
                                    return true;
                                }
                                // A closed GoldChest opens with a loot spawn of 3. Because Opened
                                // is then true, the generic chest block below skips it in the same
                                // pass.
                                if (i.Blueprint == "GoldChest" && ParentObject.IsPlayer())
                                {
                                    Chest C = i.GetPart<Chest>();
                                    if (!C.Opened)
                                    {
                                        C.Opened = true;
                                        SpriteManager.Instance.SetSprite(i.pPhysics.Skeleton.Bones[0].BoneObject, "BaseItemAtlas1,GoldChestOpen");
                                        AdventureController.Controller.SpawnLoot(i.CurrentCell, 3, "GoldChest");
                                        bSkipAddingActor = false;
                                    }
                                }
                                // Bump-open actors block the move on every bump. The _BumpedOpen
                                // property limits the event, animation, confetti and sound to the
                                // first bump, and the actor destroys itself when its animation
                                // finishes.
                                if (i.HasTag("Animation_BumpOpen") && ParentObject.IsPlayer())
                                {
                                    bSkipAddingActor = false;
                                    if (!i.HasProperty("_BumpedOpen"))
                                    {
                                        i.FireEvent("BumpedOpen");
                                        i.SetLongProperty("_BumpedOpen", 1);
                                        i.PlaySpriterTagAnimation("Animation_BumpOpen", delegate
                                        {
                                            i.Destroy();
                                        });
                                        i.pPhysics.Skeleton.Bones[0].Offset += new Vector3(1, 30, 0);
                                        i.After(0.45f, delegate
                                        {
                                            for (int x = 0; x < 30; x++)
                                            {
                                                ParticleManager.AddProjectile("ChristmasAtlas,confetti" + Rules.Random(1, 3), new Color(1, 1, 1, 1f), i.CurrentCell.Center + new Vector3(0, 0, -300), Rules.Random(0, 180), Rules.Random(150, 400), new Vector3(0, 200, 0), new Vector3(0, -300, 0), 0.6f, Rules.Random(-720, 720), Rules.Random(650, 900), 0.3f * Rules.Random(0, 1), 1f);
                                            }
                                        });
                                        if (i.HasTag("BumpOpenSound"))
                                        {
                                            SoundManager.PlaySound(i.GetBlueprint().GetTag("BumpOpenSound", string.Empty));
                                        }
                                    }
                                }
                                // Chests open once, with the contents chosen by Chest.Type.
                                // Accessories chests only send the item image to the player and do
                                // not change the sprite or block the move.
                                if (i.Blueprint == "Chest" || i.Blueprint == "BossChest" || i.Blueprint == "GoldChest" || i.Blueprint == "GoldBossChest" || i.Blueprint == "TutorialChest" || i.Blueprint == "AccessoryChest")
                                {
                                    if (ParentObject.IsPlayer())
                                    {
                                        Chest C = i.GetPart<Chest>();
                                        if (!C.Opened)
                                        {
                                            C.Opened = true;
                                            // The tutorial chest unlocks its weapon and sends that
                                            // weapon's image from the chest to the player with the
                                            // equipment label.
                                            if (C.Type == "TutorialChest")
                                            {
                                                string Weapon = "Pitchfork_Flaming";
                                                string Dialog = "Equipment:";
                                                string Sound = "Clang2";
                                                Cell cell = i.CurrentCell;
                                                Rules.UnlockItem(Weapon);
                                                ParticleManager.AddSpliner(ActorFactory.Factory.Blueprints[Weapon].GetTag("Image", string.Empty), new Vector3(cell.Center.x, cell.Center.y + 32, 5), new Vector3(Player.pPhysics.Position.x, Player.pPhysics.Position.y + 32, 5), 0.85f + Rules.Random(1, 5) / 10f, Sound, 1, Dialog + Weapon, default(Color), true);
                                                SpriteManager.Instance.SetSprite(i.pPhysics.Skeleton.Bones[0].BoneObject, "BaseItemAtlas1,ChestOpen");
                                                bSkipAddingActor = false;
                                            }
                                            else if (C.Type == "Accessories")
                                            {
                                                string Item = "Accessory_AlchemistsVial";
                                                string Dialog = "Equipment:";
                                                string Sound = "Clang2";

                                                Cell cell = i.CurrentCell;
                                                ParticleManager.AddSpliner(ActorFactory.Factory.Blueprints[Item].GetTag("Image", string.Empty), new Vector3(cell.Center.x, cell.Center.y + 32, 5), new Vector3(Player.pPhysics.Position.x, Player.pPhysics.Position.y + 32, 5), 0.85f + Rules.Random(1, 5) / 10f, Sound, 1, Dialog + Item, default(Color), true);
                                            }
                                            else if (C.Type == "Boss")
                                            {
                                                i.Destroy();
                                                Actor Door = ActorFactory.CreateActor("ExitDoor");
                                                i.CurrentCell.AddActor(Door);
                                                if (!Rules.WonDungeonWithClass(AdventureController.CurrentDungeon, PickClassView.SelectedClass))
                                                {
                                                    AdventureController.Controller.SpawnLoot(i.CurrentCell, 0, "FirstTimeBoss");
                                                }
                                                else
                                                {
                                                    AdventureController.Controller.SpawnLoot(i.CurrentCell, 10, "Boss");
                                                }
                                                bSkipAddingActor = false;
                                            }
                                            else
                                            {
                                                // Other chests make one SpawnLoot call per Amount,
                                                // so an Amount of 2 gives two calls with the chest's
                                                // Type.
                                                for (int x = 0; x < C.Amount; x++)
                                                {
                                                    AdventureController.Controller.SpawnLoot(i.CurrentCell, 6, C.Type);
                                                }
                                                SpriteManager.Instance.SetSprite(i.pPhysics.Skeleton.Bones[0].BoneObject, "BaseItemAtlas1,ChestOpen");
                                                bSkipAddingActor = false;
                                            }
                                        }

                                    }
                                }


                            }
                            // An unwalkable cell stops a non-ghost mover. On the first such cell,
                            // a player raises PlayerBumpingCell on each actor there and returns.
                            // An NPC clears the flag and continues, so it stays put.
                            if (!NewCell.IsWalkable() && this.ParentObject.pPhysics.Ghost == false)
                            {
                                if (bSkipAddingActor)
                                {
                                    bSkipAddingActor = false;
                                    if (this.ParentObject.IsPlayer())
                                    {
                                        foreach (Actor item in NewCell.Actors)
                                        {
                                            item.FireEvent("PlayerBumpingCell");
                                        }
                                    }
                                    if (this.ParentObject.IsPlayer())
                                    {
                                        return true;
                                    }
                                    continue;
                                }

                            }
                        }
                    }
                }
                catch
                {
                }
                // Placement uses only the neighbour of the actor's own CurrentCell, even for
                // larger footprints; if there is no neighbour in that direction, nothing moves.
                if (bSkipAddingActor)
                {
                    Cell dcell = ParentObject.CurrentCell.GetCellFromDirection(Direction);
                    if (dcell == null)
                    {
                        Cell.bMutePlayerFootstep = false;
                        return base.FireEvent(E);
                    }
                    List<Actor> AdjactentActors = null;
                    if(ParentObject.IsPlayer())
                    {
                        AdjactentActors = new List<Actor>();
                        foreach (Cell cell in ParentObject.CurrentCell.GetAdjacentCells())
                        {
                            Actor Act = cell.CombatObject;
                            if(Act != null)
                            {
                                AdjactentActors.Add(Act);
                            }
                        }
                    }

                    // Takes a snapshot of the destination's actors before the mover is added, so
                    // the slime checks below see only what was already there. Any slime-type actor
                    // mutes the player's footstep for this step.
                    Actor[] slimeActors = dcell.Actors.ToArray<Actor>();
                    foreach (Actor i in slimeActors)
                    {
                        if (i.Blueprint == "Slime" || i.Blueprint == "BlackSlimePuddle" || i.Blueprint.Contains("PurpleSlimePuddle") || i.Blueprint == "GreenSlimePuddle" || i.Blueprint.Contains("BlueSlimePuddle"))
                        {
                            Cell.bMutePlayerFootstep = true;
                        }
                    }
                    dcell.AddActor(ParentObject);

                    // A Friendly NPC that moves wakes every combat object found by
                    // GetAdjacentCells(2, false) around its new cell, adding each as an active
                    // actor.
                    if(!ParentObject.IsPlayer() && ParentObject.HasProperty("Friendly"))
                    {
                        foreach (Cell cell in ParentObject.CurrentCell.GetAdjacentCells(2,false))
                        {
                            if(cell.CombatObject != null)
                            {
                                AdventureController.Controller.AddActiveActor(cell.CombatObject, false);
                            }
                        }
                    }
                    bMoved = true;
                    bActed = true;
                    bool bHitSlime = false;
                    foreach (Actor i in slimeActors)
                    {
                        // An ice puddle freezes a mover without the NoSlip tag for 2 and is
                        // consumed. The break also stops any slime slip on this step.
                        if (i.Blueprint == "IceSlimePuddle" && !ParentObject.HasTag("NoSlip"))
                        {
                            ParentObject.ApplyEffect(new Frozen(2));
                            ParentObject.PlaySound("Frozen");
                            i.Destroy();
                            break;
                        }
                        // Only the first slime-type actor is handled. With NoSlip, the flag is set
                        // but there is no sound, splatter or slide.
                        if (!bHitSlime)
                        {
                            if (i.Blueprint == "Slime" || i.Blueprint == "BlackSlimePuddle" || i.Blueprint.Contains("PurpleSlimePuddle") || i.Blueprint == "GreenSlimePuddle" || i.Blueprint.Contains("BlueSlimePuddle"))
                            {
                                bHitSlime = true;
                                if (!ParentObject.HasTag("NoSlip"))
                                {
                                    ParentObject.PlaySound("Slip");
                                    if (i.Blueprint == "Slime")
                                    {
                                        ViewEffects.SlimeSplatter(i, new Color(0.4296875f, 0.4921875f, 0.0703125f, 1), 4);
                                    }
                                    if (i.Blueprint == "GreenSlimePuddle")
                                    {
                                        ViewEffects.SlimeSplatter(i, new Color(0.4296875f, 0.4921875f, 0.0703125f, 1), 4);
                                    }
                                    if (i.Blueprint == "BlackSlimePuddle")
                                    {
                                        ViewEffects.SlimeSplatter(i, new Color(0.05859375f, 0.140625f, 0.4296875f, 1), 4);
                                    }
                                    if (i.Blueprint == "BlueSlimePuddle")
                                    {
                                        ViewEffects.SlimeSplatter(i, new Color(0.05859375f, 0.140625f, 0.4296875f, 1), 4);
                                    }

                                    // Clones the puddle's sprite, scales it up and fades it over
                                    // 0.5 s as a burst effect, and removes it just before the fade
                                    // ends.
                                    GameObject Sparkle = UnityEngine.Object.Instantiate(i.pPhysics.Skeleton.Bones[0].BoneObject);
                                    Sparkle.transform.position = i.pPhysics.Skeleton.Bones[0].BoneObject.transform.position;
                                    LeanTween.scale(Sparkle, new Vector3(1.2f, 1.2f, 1), 0.5f);
                                    LeanTween.alpha(Sparkle, 0, 0.5f);
                                    Sparkle.AddComponent<Temporary>().Duration = 0.49f;
                                    i.Destroy();
                                    // The slide re-fires the same event on the actor when the next
                                    // cell in the same direction is unoccupied, so the whole move
                                    // runs again from the slime cell. A line of puddles can carry
                                    // the actor several cells.
                                    Cell newcell = dcell.GetCellFromDirection(Direction);
                                    if (newcell != null && newcell.IsUnoccupied())
                                    {
                                        bool b = ParentObject.FireEvent(E);
                                        Cell.bMutePlayerFootstep = false;
                                        return b;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A blocked move or an interaction still uses up the actor's turn.
                    bActed = true;
                }
            }
            // Clears the footstep mute set by slime, so it lasts for one move only.
            Cell.bMutePlayerFootstep = false;
            return base.FireEvent(E);
        }
    }
}
