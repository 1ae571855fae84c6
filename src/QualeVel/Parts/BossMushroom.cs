/*
 * Boss behaviour that hooks five actor events and works alongside Brain, which skips the rest of
 * its turn whenever BeforeAITakeAction returns false here. On Seen it shows a one-time chat chosen
 * by BossLevel, unless that level's Hills dungeon has been won. Before each AI action, a level-2
 * boss next to a visible player teleports away; otherwise FireCount counts down to a wind-up pose
 * and then a seven-cell line attack toward the player. Taking damage at or above LowestHealth
 * splits the boss into two half-health copies (three on Savage) and removes the original.
 * CheckBeforeDeath returns true only for the last actor of this blueprint on the map.
 */
using System;
using System.Linq;
using UnityEngine;

namespace QualeVel.Parts
{
    [Serializable]
    public class BossMushroom : IPart
    {
        /// <summary>
        /// Selects which Seen chat plays (levels 1 to 3), turns on the teleport at level 2, and
        /// above 2 lets the line attack pick ice instead of flame.
        /// </summary>
        public int BossLevel = 1;

        /// <summary>
        /// Dice string passed to Rules.Roll; a new roll is made for each actor the line attack
        /// strikes.
        /// </summary>
        public string Damage = "2-4";

        /// <summary>
        /// Split threshold. A boss at 21 health splits into two at 10, which can each split again
        /// into two at 5; those stay below 10 and never split.
        /// </summary>
        private int LowestHealth = 10;

        /// <summary>
        /// Turns left before the line attack: it is decremented on every BeforeAITakeAction that
        /// gets past the teleport, shows the wind-up pose at 1, fires at 0 or below, then goes back
        /// to 3.
        /// </summary>
        private int FireCount = 3;

        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "BeforeAITakeAction");
            Object.RegisterPartEvent(this, "BeforeTakeDamage");
            Object.RegisterPartEvent(this, "CheckBeforeDeath");
            Object.RegisterPartEvent(this, "BeforeDeath");
            Object.RegisterPartEvent(this, "Seen");
        }

        /// <summary>
        /// The chat flags are static, so every instance shares them, including copies made by
        /// splitting, and each chat plays at most once per run. Static fields are also left out of
        /// the serialized part state.
        /// </summary>
        private static bool bChat1;

        private static bool bChat2;

        private static bool bChat3;

        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "Seen")
            {
                // Each level has its own flag and dungeon check, so a boss only triggers the chat
                // that matches its BossLevel.
                if (BossLevel == 1 && bChat1 == false && !Rules.WonDungeonOnAnyLevel("Hills1"))
                {
                    bChat1 = true;
                    ViewManager.Manager.QuickChat("Sapius1");
                }

                if (BossLevel == 2 && bChat2 == false && !Rules.WonDungeonOnAnyLevel("Hills2"))
                {
                    bChat2 = true;
                    ViewManager.Manager.QuickChat("Sapius2");
                }

                if (BossLevel == 3 && bChat3 == false && !Rules.WonDungeonOnAnyLevel("Hills3"))
                {
                    bChat3 = true;
                    ViewManager.Manager.QuickChat("Sapius3");
                }
            }

            if (E.ID == "BeforeAITakeAction")
            {
                // A level-2 boss next to a visible player jumps to an empty cell within 5. It
                // plays the effect at both ends, scales the sprite up from zero, and gives up its
                // turn without changing FireCount.
                if (BossLevel == 2 && Player != null && Player.HasEffect("Hidden") == false && ParentObject.CellDistanceTo(Player) <= 1)
                {
                    ParentObject.CurrentCell.PlayOneoffAnimation("blockhead/wizard_teleport", 0, new Vector3(0, 0, -50));
                    ParentObject.CurrentCell.RemoveActor(ParentObject);

                    var Cell = ParentObject.CurrentCell.GetEmptyCellWithin(5);
                    Cell.AddActor(ParentObject);

                    LeanTween.scalefrom((ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).BoneObject, new Vector3(0, 0, 0), 1f);
                    Cell.PlayOneoffAnimation("blockhead/wizard_teleport", 0, new Vector3(0, 0, -50));
                    ParentObject.PlaySound("teleport");
                    ParentObject.pPhysics.bActed = true;

                    return false;
                }

                // Starting from 3, the first action leaves 2 and falls through to normal Brain
                // movement, the second reaches 1 and winds up, and the third reaches 0 and fires.
                FireCount -= 1;

                if (FireCount == 1)
                {
                    ParentObject.PlaySpriterAnimation("mushroom people/mushroom_boss_waiting_to_explode_idle");
                    (ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).Animation.AnimateAsLooping = true;
                    (ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).Animation.AnimateAsLooping = true;
                    ParentObject.pPhysics.bActed = true;
                    return false;
                }

                // If the player is hidden or has no cell at 0, nothing fires and the count keeps
                // dropping below 0. The attack then fires on the first later turn when the player
                // can be targeted.
                if (FireCount <= 0 && Player != null && Player.HasEffect("Hidden") == false && Player.CurrentCell != null && ParentObject.CurrentCell != null)
                {
                    // Reset before the attack so the next volley also takes three actions. The
                    // colour reset clears any tint from the wind-up.
                    FireCount = 3;
                    ParentObject.pPhysics.bActed = true;
                    ParentObject.pPhysics.Skeleton.ColorRemap = new Color(1, 1, 1);

                    string Dir = ParentObject.CurrentCell.GetDirectionFromCell(Player.CurrentCell);
                    int Type = 0;

                    // Levels 1 and 2 always use flame (Type 0). Higher levels take the kind from
                    // Rules.Random(0, 1).
                    if (BossLevel > 2)
                    {
                        Type = Rules.Random(0, 1);
                    }

                    Cell Start = ParentObject.CurrentCell.GetCellFromDirection(Dir);
                    int tiles = 7;

                    if (Type == 0)
                    {
                        ParentObject.PlaySound("Blast1");
                    }

                    if (Type == 1)
                    {
                        ParentObject.PlaySound("Crystal1");
                    }

                    // Walks outward from the cell next to the boss toward the player for up to
                    // seven cells, stopping early at the map edge or at an occluding cell.
                    while (Start != null && tiles > 0)
                    {
                        if (Start == null || Start.IsOccluding())
                            break;

                        // Actors with the boss's own blueprint are skipped, so copies made by
                        // splitting never hurt each other. Ice also applies a two-turn Frozen
                        // effect.
                        if (Start.CombatObject != null && Start.CombatObject.Blueprint != ParentObject.Blueprint)
                        {
                            Start.CombatObject.GetPart<Combat>().Health -= Rules.Roll(Damage);
                            if (Type == 1)
                            {
                                Start.CombatObject.ApplyEffect(new Frozen(2));
                            }
                        }

                        if (Type == 0)
                        {
                            Start.Flames();
                        }

                        if (Type == 1)
                        {
                            Start.PlayOneoffAnimation("spells/groundice", 0, new Vector3(0, 0, -50));
                        }

                        Start = Start.GetCellFromDirection(Dir);
                        tiles--;
                    }

                    ParentObject.PlaySpriterTagAnimation("Animation_Idle");


                    return false;
                }
            }
            // The split only happens while current health is at least LowestHealth; below that,
            // damage is left to the normal handling.
            if (E.ID == "BeforeTakeDamage" && ParentObject.GetPart<Combat>().Health >= LowestHealth)
            {
                // Integer division rounds down: 15 health gives each copy 7.
                int health = ParentObject.GetPart<Combat>().Health / 2;

                var Empt = ParentObject.CurrentCell.GetReallyEmptyCellWithin(12);
                // Each copy is a new actor of the same blueprint in a free cell within 12. It is
                // marked seen and added to the active actors so it acts right away.
                Empt.AddActor(ParentObject.Blueprint).GetPart<Combat>().SetHealthForced(health);
                Empt.CombatObject.GetPart<Brain>().bSeen = true;
                AdventureController.Controller.AddActiveActor(Empt.CombatObject);

                var Empt2 = ParentObject.CurrentCell.GetReallyEmptyCellWithin(12);
                Empt2.AddActor(ParentObject.Blueprint).GetPart<Combat>().SetHealthForced(health);
                Empt2.CombatObject.GetPart<Brain>().bSeen = true;
                AdventureController.Controller.AddActiveActor(Empt2.CombatObject);

                // Savage difficulty adds a third copy at the same halved health.
                if (Rules.GetDifficulty() == "Savage")
                {
                    var Empt3 = ParentObject.CurrentCell.GetReallyEmptyCellWithin(12);
                    Empt3.AddActor(ParentObject.Blueprint).GetPart<Combat>().SetHealthForced(health);
                    Empt3.CombatObject.GetPart<Brain>().bSeen = true;
                    AdventureController.Controller.AddActiveActor(Empt3.CombatObject);

                    LeanTween.scalefrom((Empt3.CombatObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).BoneObject, new Vector3(0, 0, 0), 1f);
                    Empt3.PlayOneoffAnimation("blockhead/wizard_teleport", 0, new Vector3(0, 0, -50));
                }

                LeanTween.scalefrom((Empt.CombatObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).BoneObject, new Vector3(0, 0, 0), 1f);
                LeanTween.scalefrom((Empt2.CombatObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).BoneObject, new Vector3(0, 0, 0), 1f);
                ParentObject.CurrentCell.PlayOneoffAnimation("blockhead/wizard_teleport", 0, new Vector3(0, 0, -50));
                Empt.PlayOneoffAnimation("blockhead/wizard_teleport", 0, new Vector3(0, 0, -50));
                Empt2.PlayOneoffAnimation("blockhead/wizard_teleport", 0, new Vector3(0, 0, -50));

                SoundManager.PlaySound("Popping");

                Vector3 MainScreenPos = GameObject.Find("Main Camera").GetComponent<Camera>().WorldToScreenPoint(ParentObject.pPhysics.Position);
                Vector3 UIWorldPos = GameObject.Find("_UICamera").GetComponent<Camera>().ScreenToWorldPoint(MainScreenPos);
                Vector3 XPBarUIWorldPosition = ViewManager.Manager.GetView<ViewDungeon>()["XPBar"]["Frame"].Elements["ButtonFace"].transform.position;

                // The original is destroyed only after every copy has been placed, because the
                // free-cell searches start from its current cell.
                ParentObject.Destroy();


                return false;
            }
            if (E.ID == "CheckBeforeDeath")
            {
                Debug.Log("Sapius count: " + AdventureController.CurrentMap_.GetActors(ParentObject.Blueprint).Count);
                // With more than one actor of this blueprint on the map it returns false, so only
                // the last remaining copy returns true here.
                if (AdventureController.CurrentMap_.GetActors(ParentObject.Blueprint).Count <= 1)
                {
                    Vector3 MainScreenPos = GameObject.Find("Main Camera").GetComponent<Camera>().WorldToScreenPoint(ParentObject.pPhysics.Position);
                    Vector3 UIWorldPos = GameObject.Find("_UICamera").GetComponent<Camera>().ScreenToWorldPoint(MainScreenPos);
                    Vector3 XPBarUIWorldPosition = ViewManager.Manager.GetView<ViewDungeon>()["XPBar"]["Frame"].Elements["ButtonFace"].transform.position;

                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }
}
