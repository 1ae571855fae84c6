/*
 * Holds an actor's damage range and health and turns each health change into its effects. The
 * Health setter lets shields, invulnerability and stone health absorb a loss, then fires damage
 * events. When health reaches zero, it drops stamina stars and loot, runs death events that may
 * cancel the death, counts the kill and destroys the actor. UpdateHearts redraws stone hearts for
 * the player or a health bar for monsters. It does nothing until ObjectCreated has fired, and that
 * event also fixes _MaxHealth at the health set before it. Update moves a tick on each monster's
 * bar to show the player's average displayed damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using QualeVel.Parts;
using System.Linq;
using QualeVel.Particles;

namespace QualeVel.Parts {
    public class Combat : IPart
    {
        /// <summary>
        /// These three counters are static and shared by every Combat part; this code only
        /// increments them.
        /// </summary>
        public static int AlliesKilledThisTurn;//Used to determine if we should gain bonus stamina after killing a monster, or two.
        public static int KilledThisTurn;
        public static int KilledThisDungeon;
        public int StaminaReward;
        public int _DamageBonus;
        public int DamageBonus
        {
            get
            {
                return _DamageBonus;
            }
            set
            {
                _DamageBonus = value;
            }
        }
        public int ZeroStart;
        /// <summary>
        /// Holds one entry, so the Damage setter uses only the first comma-separated level.
        /// </summary>
        public string[] DamageLevels = new string[1];
        /// <summary>
        /// Write-only. A value with '-' is a range: "2-5" gives LowDamage 2 and HighDamage 5.
        /// Otherwise it is a comma list of levels, and the first entry sets the range to 4x to 6x:
        /// "3" gives 12 to 18. Non-numeric parts make Convert.ToInt32 throw.
        /// </summary>
        public string Damage
        {
            set
            {
                if(value.Contains('-'))
                {
                    string[] DamageSplit = value.Split('-');
                    LowDamage = System.Convert.ToInt32(DamageSplit[0]);
                    HighDamage = System.Convert.ToInt32(DamageSplit[1]);
                }
                else
                {
                    // ZeroStart begins at 1 and takes the index of the first level that is "0" or
                    // past the end of the list; with a single level, it becomes 0 only when that
                    // level is "0".
                    ZeroStart = 1;

                    //Set our damage levels according to the comma
                    string[] split = value.Split(',');
                    for (int i = 0; i < DamageLevels.Length; ++i)
                    {
                        if (i >= split.Length)
                        {
                            DamageLevels[i] = "0";
                            if (ZeroStart == 1)
                            {
                                ZeroStart = i;
                            }
                        }
                        else
                        {
                            if (split[i] == "0")
                            {
                                if (ZeroStart == 1)
                                {
                                    ZeroStart = i;
                                }
                            }
                            DamageLevels[i] = split[i];
                        }
                    }
                    LowDamage = System.Convert.ToInt32(DamageLevels[0])*4;
                    HighDamage = System.Convert.ToInt32(DamageLevels[0])*6;
                }
            }
        }
        public int LowDamage;
        public int HighDamage;
        public string ExtraReward = string.Empty;
        /// <summary>
        /// A DamageMod of exactly 100 returns a flat 2. Any other value is added to a Rules.Roll
        /// between LowDamage and HighDamage, and the sum is not clamped, so a large negative mod
        /// gives a negative result.
        /// </summary>
        public int GetDamage(int Type, int DamageMod)
        {
            if(DamageMod == 100) {
                return 2;    
            }
            return Rules.Roll(LowDamage, HighDamage) + DamageMod;
        }
        public string PlayerHealOnDamage;

        public int _HealthType;
        public int HealthType
        {
            get
            {
                return _HealthType;
            }
            set
            {
                _HealthType = value;
                UpdateHearts();
            }
        }
        public int _StoneHealth;
        /// <summary>
        /// Sets _Health directly and skips every rule in the Health setter: no shields, events,
        /// death handling or player cap.
        /// </summary>
        public void SetHealthForced(int NewValue)
        {
            _Health = NewValue;
            UpdateHearts();
        }
        /// <summary>
        /// Each write redraws the hearts, so changing stone health during play updates the player's
        /// stone hearts at once.
        /// </summary>
        public int StoneHealth
        {
            get
            {
                return _StoneHealth;
            }
            set
            {
                _StoneHealth = value;
                UpdateHearts();
            }
        }
        /// <summary>
        /// Set from _Health when ObjectCreated fires; it caps the player's health and scales the
        /// monster bar.
        /// </summary>
        public int _MaxHealth;//When attaching a heart for a creature we use this number to determine how many HP it really has.
        public int _Health;
        public int Health
        {
            get
            {
                return _Health;
            }
            set
            {
                // With the IDKFA flag set, the player's health ignores every write, gains as well
                // as losses.
                if (ParentObject.IsPlayer() && AdventureController.Controller.IDKFA)
                {
                    return;
                }
                int OldValue = _Health;

                // Shielded and TemporaryShielded swallow the whole loss, whatever its size, and
                // TemporaryShielded also fires TemporaryShieldHit. Gains pass through unaffected.
                if (value < OldValue && ParentObject.HasEffect("Shielded"))
                {
                    int ShieldDamage = OldValue - value;
                    ParentObject.FireEvent("OnShieldProtection");
                    return;
                }
                if (value < OldValue && ParentObject.HasTag("Invulnerable"))
                {
                    return;
                }
                if (value < OldValue && ParentObject.HasEffect("TemporaryShielded"))
                {
                    ParentObject.FireEvent("TemporaryShieldHit");
                    ParentObject.FireEvent("OnShieldProtection");
                    return;
                }
                // A loss on an actor already at or below zero is dropped, so death handling cannot
                // run again from another hit.
                if (value < OldValue && _Health <= 0)
                {
                    Debug.LogWarning("Setting health less than 0 when target is already dead.");
                    return;
                }
                if (value < OldValue)
                {
                    int Damage = OldValue - value;
                    // Stone health absorbs damage first. Example: old health 10, new value 4 and
                    // StoneHealth 3 give Damage 6. The stone soaks 3, value becomes 7, and only 3
                    // reaches real health. With StoneHealth 6 or more, the whole 6 is absorbed and
                    // health is unchanged.
                    if(StoneHealth > 0)
                    {
                        if(StoneHealth >= Damage)
                        {
                            StoneHealth -= Damage;
                            UpdateHearts();
                            return;
                        }
                        else
                        {
                            value += StoneHealth;
                            StoneHealth = 0;
                            UpdateHearts();
                        }
                    }
                    if(value >= OldValue)
                    {
                        return;
                    }
                    // A BeforeTakeDamage handler returning false cancels the loss; the amount
                    // passed is the loss left after stone absorption.
                    if (!ParentObject.FireEvent(new ActorEvent("BeforeTakeDamage", "Damage", OldValue - value), false))
                    {
                        return;
                    }
                    if (!ParentObject.IsPlayer())
                    {
                        // Any loss on a non-player actor is reported to the player as DealtDamage,
                        // together with the target.
                        Player.FireEvent(new ActorEvent("DealtDamage", "Damage", OldValue - value, "Target", ParentObject), false);
                    }
                }
                _Health = value;
                // Only the player is capped at _MaxHealth; a monster's health can be raised above
                // its starting value.
                if (ParentObject.IsPlayer() && _Health > _MaxHealth)
                {
                    _Health = _MaxHealth;
                }
                if (_Health <= 0)
                {
                    if (!ParentObject.IsPlayer())
                    {
                        // The star count is StaminaReward, plus one when the player has the
                        // WeaponmodRousing part and Rules.Random(1,100) gives 20 or less.
                        int TotalStars = StaminaReward;
                        if(Player.HasPart("WeaponmodRousing"))
                        {
                            if(Rules.Random(1,100) <= 20)
                            {
                                TotalStars++;
                            }
                        }
                        for (int i = 0; i < TotalStars; i++)
                        {
                            string sprite = "AdventureUIAtlas1,stamina_star_drop";
                            // Each star flies in world space from the dead actor to the player. A
                            // BigStar copy is converted through the main camera's screen point
                            // into UI space and flies to the XP bar's button face.
                            ParticleManager.AddSpliner(sprite, new Vector3(ParentObject.pPhysics.Position.x, ParentObject.pPhysics.Position.y + 32, 5), new Vector3(Player.pPhysics.Position.x, Player.pPhysics.Position.y + 32, 5), 1f, "Ping", 0f);

                            Vector3 WSPos = GameObject.Find("Main Camera").GetComponent<Camera>().WorldToScreenPoint(ParentObject.pPhysics.Position);
                            Vector3 UnitySpace = GameObject.Find("_UICamera").GetComponent<Camera>().ScreenToWorldPoint(WSPos);

                            Vector3 XPPos = ViewManager.Manager.GetView<ViewDungeon>()["XPBar"]["Frame"].Elements["ButtonFace"].transform.position;
                            if (!ParentObject.HasTag("NoLoot") && !ParentObject.HasProperty("NoLoot"))
                            {
                                ParticleManager.AddSplinerUnhinged("AdventureUIAtlas1,BigStar", UnitySpace, XPPos, 0.75f, "Ping", 0f);
                            }
                        }

                        // Loot quality is "Monster" unless the AlwaysHeart tag is set. NoLoot, as
                        // a tag or a property, suppresses the loot and the BigStar copies but not
                        // the world-space stars or the Scroll extra.
                        string Quality = "Monster";

                        if (ParentObject.HasTag("AlwaysHeart"))
                        {
                            Quality = "AlwaysHeart";
                        }
                        if (!ParentObject.HasTag("NoLoot") && !ParentObject.HasProperty("NoLoot"))
                        {
                            AdventureController.Controller.SpawnLoot(ParentObject.CurrentCell, StaminaReward, Quality);
                        }
                        if (ExtraReward == "Scroll")
                        {
                            AdventureController.Controller.SpawnLoot(ParentObject.CurrentCell, 0, "Table:JarContents_Scrolls");
                        }
                    }
                    else
                    {
                        UpdateHearts();
                    }
                    // By this point rewards are already spawned and _Health is already stored at
                    // zero or below. A false from OnDeadlyDamage, BeforeDeath or AfterDeath leaves
                    // the actor undestroyed with that health, and the check above then ignores
                    // further losses.
                    if (!ParentObject.FireEvent("OnDeadlyDamage"))
                    {
                        return;
                    }
                    if (!ParentObject.IsPlayer())
                    {
                        Player.FireEvent(new ActorEvent("ActorDying", "Actor", ParentObject), false);
                    }
                    // CheckBeforeDeath acts as a switch: when it returns false, BeforeDeath and
                    // AfterDeath are skipped and the death goes ahead without them.
                    if (ParentObject.FireEvent("CheckBeforeDeath"))
                    {
                        if (!ParentObject.FireEvent("BeforeDeath"))
                        {
                            return;
                        }
                        if (!ParentObject.FireEvent("AfterDeath"))
                        {
                            return;
                        }
                    }

                    MetricsManager.LogEvent("Monster:Death:" + this.ParentObject.Blueprint);

                    // A hostile death counts toward KilledThisTurn on any turn but toward
                    // KilledThisDungeon only on the player's or an ally's turn. A non-hostile,
                    // non-player death counts as an ally only on the player's own turn.
                    if (ParentObject.IsHostile())
                    {
                        KilledThisTurn++;
                        if (AdventureController.Controller.IsPlayerOrAllyTurn())
                        {
                            KilledThisDungeon++;
                        }
                    }
                    else if (!ParentObject.IsPlayer() && !ParentObject.IsHostile() && AdventureController.Controller.IsPlayerTurn())
                    {
                        AlliesKilledThisTurn++;
                    }

                    if (ParentObject.IsPlayer())
                    {
                        MetricsManager.LogEvent("Player:Death");
                    }

                    if (ParentObject.IsPlayer())
                    {
                        AdventureController.Controller.Closing = true;//Stop user input during closing
                        AdventureController.Controller.CloseCountdown = 3f;
                    }
                    // Destroy runs before Dead is set, so anything reached from Destroy still sees
                    // the earlier Dead value.
                    ViewEffects.Murder(ParentObject, false);
                    ParentObject.Destroy();
                    ParentObject.Dead = true;
                }
                else
                {
                    UpdateHearts();
                    if (_Health < OldValue)
                    {
                        if (ParentObject.IsPlayer())
                        {
                            ViewEffects.ShakeView();
                        }
                        // OriginalPoints is the full loss after stone absorption and is shown as
                        // the number on the melting heart.
                        int Points = OldValue - _Health;
                        int OriginalPoints = Points;
                        int Spacing = 56 - 14;
                        Points = 0;
                        int StartX = 0;

                        int Offset = 110;
                        // The hearts float 110 units up, plus the blueprint's HeartOffset tag when
                        // the actor has it.
                        if(ParentObject.HasTag("HeartOffset"))
                        {
                            Offset += Convert.ToInt32(ParentObject.GetBlueprint().GetTag("HeartOffset", string.Empty));
                        }
                        // Points is forced to 2, so the loop draws exactly one pair. At i = 0 it
                        // draws a melting heart at x 0 with the damage number. At i = 1 it draws a
                        // second heart at x 2, with the first bool argument set to true.
                        Points = 2;

                        float HorizontalOffset = 0;

                        //Actually animate the melting hearts
                        for (int i = 0; i < Points; i++)
                        {
                            if (i % 2 == 0)
                            {
                                ParentObject.PlayOneoffOverlayAnimation("heart_animation/heart_melting", 0.0f, new Vector3((Spacing * (i / 2)) + StartX + HorizontalOffset, Offset, -200), null, false, false);
                                ParentObject.PlayOneoffOverlayText(OriginalPoints.ToString(), 1f, new Vector3((Spacing * (i / 2)) + StartX + HorizontalOffset, Offset, -210));
                            }
                            else
                            {
                                ParentObject.PlayOneoffOverlayAnimation("heart_animation/heart_melting", 0.0f, new Vector3((Spacing * ((i - 1) / 2)) + StartX + 2 + HorizontalOffset, Offset, -200), null, true, false);
                            }
                        }

                        ParentObject.FireEvent("OnDamage");
                    }
                }
            }
        }
        bool Created = false;
        public override void Update()
        {
            if(ParentObject.bDestroyed)
            {
                return;
            }
            if(ParentObject.IsPlayer())
            {
                return;
            }
            // Skips destroyed actors and the player. The tick is repositioned only when the
            // displayed lower or upper damage has changed; LastLowDamage and LastHighDamage start
            // at -1, so the first frame always draws it.
            if(LastHighDamage != AdventureController.Controller.GetDisplayUpperDamage() || LastLowDamage != AdventureController.Controller.GetDisplayLowerDamage())
            {
                LastLowDamage = AdventureController.Controller.GetDisplayLowerDamage();
                LastHighDamage = AdventureController.Controller.GetDisplayUpperDamage();
                if(!ParentObject.HasTag("NoCombatHearts"))
                {
                    float OtherOffsetY = 0f;
                    if (ParentObject.HasTag("YCellOffset"))
                    {
                        OtherOffsetY -= Convert.ToInt32(ParentObject.GetBlueprint().GetTag("YCellOffset", string.Empty));
                    }
                    if (!ParentObject.pPhysics.Skeleton.HasNamedBone("DamageTick"))
                    {
                        ParentObject.pPhysics.Skeleton.AddNamedBone("DamageTick", SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,damagetick"));
                    }
                    // The bar spans 49 units starting at x -24. Example: _MaxHealth 98 and
                    // displayed damage 4 to 8 give SizePerPoint 2, Average 6 and PointsToMove 3,
                    // so the tick sits at x -21. An average at or above the maximum health is
                    // capped at 49, which is x 25.
                    float SizePerPoint = _MaxHealth / 49f;
                    float Average = ((LastLowDamage+LastHighDamage) / 2f);
                    float PointsToMove = Average / SizePerPoint;
                    if (PointsToMove > 49)
                    {
                        PointsToMove = 49;
                    }
                    ParentObject.pPhysics.Skeleton.NamedBones["DamageTick"].Offset = new Vector3(-24 + (PointsToMove), -14 + OtherOffsetY, -1.1f);
                    ParentObject.pPhysics.Skeleton.NamedBones["DamageTick"].BoneObject.transform.localScale = new Vector3(1, 1, 1);
                }
            }
        }       
        
        /// <summary>
        /// Names of the stone-heart bones drawn for the player; cleared and refilled on each
        /// redraw.
        /// </summary>
        List<string> HeartBones = new List<string>();

        public void UpdateHearts()
        {
            // Redraws are ignored until ObjectCreated sets Created, so health and stone health
            // assigned during setup draw nothing.
            if (!Created)
            {
                return;
            }
            if(ParentObject.IsPlayer())//Draw health for player
            {
                List<string> NamesToRemove = new List<string>();
                // For the player, every bone whose name starts with Health or Stone_Heart is
                // destroyed, and only stone hearts are drawn back. The names are gathered into a
                // list first, so the collection being walked is not changed mid-loop.
                foreach (string key in ParentObject.pPhysics.Skeleton.NamedBones.Keys)
                {
                    if (key.StartsWith("Health") || key.StartsWith("Stone_Heart"))
                    {
                        NamesToRemove.Add(key);
                    }
                }
                foreach (string Name in NamesToRemove)
                {
                    ParentObject.pPhysics.Skeleton.DestroyNamedBone(Name);
                }
                HeartBones.Clear();

                {
                    string SpriteString = "AdventureUIAtlas1,StoneHeart";
                    {
                        string SpriteString_Half = "AdventureUIAtlas1,StoneHeartHalf";
                        { 
                            int points = 0;
                            points = StoneHealth / 2;//How many heart bones we will actually use
                            if (points < 1)
                            {
                                points = 1;
                            }
                            {
                                exSprite Heart;

                                // Draws one bone per two stone points, with a half heart last when
                                // the count is odd. The bones are spaced 17 apart and centred
                                // using integer arithmetic. Example: StoneHealth 5 gives points 2
                                // and Offset -9. That draws full hearts Stone_Heart5 at -9 and
                                // Stone_Heart3 at 8, plus a half heart Stone_Heart1 at 25.
                                // StoneHealth 0 draws nothing.
                                float Offset = -(17 * points / 2) + 8;
                                {
                                    float Height = 0;
                                    for (int b = StoneHealth; b > 0; b -= 2)
                                    {
                                        if (b >= 2)
                                        {
                                            Heart = ParentObject.pPhysics.Skeleton.AddNamedBone("Stone_Heart" + b, SpriteManager.Instance.CreateSprite(SpriteString)).BoneObject.GetComponent<exSprite>();
                                        }
                                        else
                                        {
                                            Heart = ParentObject.pPhysics.Skeleton.AddNamedBone("Stone_Heart" + b, SpriteManager.Instance.CreateSprite(SpriteString_Half)).BoneObject.GetComponent<exSprite>();
                                        }
                                        ParentObject.pPhysics.Skeleton.NamedBones["Stone_Heart" + b].Offset = new Vector3(Offset, Height - 24, -5);
                                        ParentObject.pPhysics.Skeleton.NamedBones["Stone_Heart" + b].bFlippable = false;
                                        HeartBones.Add("Stone_Heart" + b);
                                        Offset += 17;
                                    }
                                }
                            }
                        }
                    }
                }
                
            }
            else//Draw health for monster
            {
                float OtherOffsetY = 0f;
                if (ParentObject.HasTag("YCellOffset"))
                {
                    OtherOffsetY -= Convert.ToInt32(ParentObject.GetBlueprint().GetTag("YCellOffset", string.Empty));
                }
                float OtherOffsetZ = 0f;
                // Monsters tagged NoCombatHearts get no bar. For the rest, the bar bones are built
                // once, and later redraws only adjust the fill.
                if(ParentObject.HasTag("NoCombatHearts"))
                {
                    return;
                }

                {
                    if (!ParentObject.pPhysics.Skeleton.HasNamedBone("Health"))
                    {
                        ParentObject.pPhysics.Skeleton.AddNamedBone("Health", AssetManager.SmallFontInstance);
                        ParentObject.pPhysics.Skeleton.AddNamedBone("HealthBackground", SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,monster_health_bg"));
                        ParentObject.pPhysics.Skeleton.AddNamedBone("HealthBackground", SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,monster_health_bg"));
                        ParentObject.pPhysics.Skeleton.NamedBones["HealthBackground"].Offset = new Vector3(0,-16+OtherOffsetY, 0);
                        ParentObject.pPhysics.Skeleton.AddNamedBone("HealthLeft", SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,monster_health_fill_end"));
                        ParentObject.pPhysics.Skeleton.AddNamedBone("HealthRight", SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,monster_health_fill_end_right"));
                        ParentObject.pPhysics.Skeleton.AddNamedBone("HealthMid", SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,monster_health_fill_middle"));
                        ParentObject.pPhysics.Skeleton.NamedBones["HealthLeft"].Offset = new Vector3(-24, -16 + OtherOffsetY, -1 + OtherOffsetZ);
                        ParentObject.pPhysics.Skeleton.NamedBones["HealthRight"].Offset = new Vector3(23, -16 + OtherOffsetY, -1 + OtherOffsetZ);
                        ParentObject.pPhysics.Skeleton.NamedBones["HealthMid"].BoneObject.GetComponent<exSprite>().customSize = true;
                        ParentObject.pPhysics.Skeleton.NamedBones["HealthMid"].BoneObject.GetComponent<exSprite>().width = 41;
                        ParentObject.pPhysics.Skeleton.NamedBones["HealthMid"].Offset = new Vector3(0, -16 + OtherOffsetY, -1 + OtherOffsetZ);

                        foreach (string key in ParentObject.pPhysics.Skeleton.NamedBones.Keys)
                        {
                            if (key.Contains("Health"))
                            {
                                ParentObject.pPhysics.Skeleton.NamedBones[key].bFlippable = false;
                            }
                        }
                    }
                    // The Health text bone is cleared on every redraw, so no number is shown
                    // beside the bar.
                    ParentObject.pPhysics.Skeleton.NamedBones["Health"].BoneObject.GetComponent<exSpriteFont>().text = string.Empty;
                    ParentObject.pPhysics.Skeleton.NamedBones["Health"].BoneObject.GetComponent<exSpriteFont>().Commit();

                    float HealthPercentage = 1;
                    if (_MaxHealth != 0)
                    {
                        // A _MaxHealth of 0 leaves the bar full. Example: 5 of 10 health gives
                        // 0.5, which is a 20.5-wide fill shifted left by 10.25 so its left edge
                        // stays at -20.5. The right end cap shows only at exactly full health.
                        HealthPercentage = _Health / (float)_MaxHealth;
                    }
                    if (HealthPercentage == 1)
                    {
                        SpriteManager.Instance.SetSprite(ParentObject.pPhysics.Skeleton.NamedBones["HealthRight"].BoneObject, "AdventureUIAtlas1,monster_health_fill_end_right");
                    }
                    else
                    {
                        SpriteManager.Instance.SetSprite(ParentObject.pPhysics.Skeleton.NamedBones["HealthRight"].BoneObject, "BaseAtlas1,Blank");
                    }
                    ParentObject.pPhysics.Skeleton.NamedBones["HealthMid"].BoneObject.GetComponent<exSprite>().width = (41*HealthPercentage);
                    ParentObject.pPhysics.Skeleton.NamedBones["HealthMid"].Offset = new Vector3(-41*(1-HealthPercentage) / 2, -16 + OtherOffsetY, -1 + OtherOffsetZ);
                    ParentObject.pPhysics.Skeleton.NamedBones["HealthMid"].BoneObject.GetComponent<exSprite>().Commit();
                    ParentObject.pPhysics.Skeleton.NamedBones["HealthRight"].BoneObject.GetComponent<exSprite>().Commit();
                }
            }
        }
        
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "EndTurn");
            Object.RegisterPartEvent(this, "ObjectCreated");
        }
        public int LastLowDamage = -1;
        public int LastHighDamage = -1;
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "ObjectCreated")
            {
                Created = true;
                // Whatever _Health holds when ObjectCreated fires becomes the maximum, so Health
                // has to be set before that event.
                _MaxHealth = _Health;
                UpdateHearts();
            }
            return true;
        }
    }
}
