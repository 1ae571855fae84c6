/*
 * Drives a town villager each "AITownFrame" event. A thought timer runs down and, when it expires,
 * Think adds or removes a thought bubble on the skeleton. After WaitTime runs out, the villager
 * picks a neighbouring cell, biased back toward its anchor building when far from it, walks there,
 * and idles for a random wait. Clicking the bubble ("ThoughtBubbleClicked") branches by blueprint
 * and quest state into pink wisp quest dialogue, slime tutorial history, or a random saying.
 * NextThought, WaitTime, DestinationCell and bWalking carry the state between frames.
 */
using System;
using UnityEngine;

namespace QualeVel.Parts
{
    public class TownBrain : IPart
    {
        public string Behavior = "Default";

        /// <summary>
        /// Cell the villager is walking to. Null means a new target is chosen once WaitTime runs
        /// out. It is cleared on arrival, or when the chosen cell holds a building or lies in the
        /// river.
        /// </summary>
        public TownCell DestinationCell;

        /// <summary>
        /// World units per second, multiplied by Time.deltaTime each frame: at 32 and a 0.5 s frame
        /// the actor moves 16 units.
        /// </summary>
        public float WalkSpeed = 32f;

        /// <summary>
        /// True while the walk animation is playing, so the animation starts once per trip rather
        /// than every frame.
        /// </summary>
        public bool bWalking;

        /// <summary>
        /// Seconds left standing still after arriving; set to Rules.Random(0, 4) on arrival and
        /// counted down by frame time.
        /// </summary>
        public float WaitTime;

        /// <summary>
        /// Seconds until the next thought check. At zero or below it resets to Rules.Random(45, 70)
        /// and Think is called, and Think may overwrite that delay.
        /// </summary>
        public float NextThought;

        public TownBrain()
        {
        }

        public override void Register(Actor Object)
        {    
            // Both events are handled in FireEvent; without these registrations neither the
            // per-frame logic nor bubble clicks reach this part.
            Object.RegisterPartEvent(this, "AITownFrame");
            Object.RegisterPartEvent(this, "ThoughtBubbleClicked");
        }

        public void CloseQuestBubble()
        {
            ParentObject.pPhysics.Skeleton.DestroyNamedBone("QuestBubble");
        }

        public void CloseWaitBubble()
        {
            ParentObject.pPhysics.Skeleton.DestroyNamedBone("WaitBubble");
        }

        public void ShowQuestBubble()
        {
        }

        public void ShowWaitBubble()
        {
        }

        /// <summary>
        /// A null Idea removes the thought bubble and its contents, and any other value adds them
        /// if missing. An existing quest or wait bubble blocks both. For the pink wisp and slime
        /// blueprints, NextThought is rewritten first, so their checks come sooner or later than
        /// the default.
        /// </summary>
        public void Think(string Idea)
        {
            // A pink wisp without Yule1, while the Town view is shown, rechecks after 1 second
            // instead of 45–70.
            if (this.ParentObject.Blueprint == "TownPinkWisp" && Idea != null && !QuestManager.HasQuest("Yule1") && ViewManager.Manager.CurrentView != null && ViewManager.Manager.CurrentView.ViewID == "Town")
            {
                this.NextThought = 1f;
            }
            if (this.ParentObject.Blueprint == "TownSlime" && Idea != null)
            {
                // Before tutorial stage 23, or at stage 23 outside the Town view, the slime only
                // reschedules: 30 s once SpencerChat is 1, otherwise 1 s. It returns without
                // drawing anything.
                if (TownController.Instance.TutorialStage < 23 || (TownController.Instance.TutorialStage == 23 && ViewManager.Manager.CurrentView.ViewID != "Town"))
                {
                    if (Rules.GetGamestateInt("SpencerChat", 0) == 1)
                    {
                        this.NextThought = 30f;
                    }
                    else
                    {
                        this.NextThought = 1f;
                    }
                    return;
                }
                // Later, once SpencerChat is 1, the slime skips this thought and waits 10 s unless
                // Rules.Random(1, 10) returns 10 or more.
                if (Rules.GetGamestateInt("SpencerChat", 0) == 1 && Rules.Random(1, 10) < 10)
                {
                    this.NextThought = 10f;
                    return;
                }
            }
            // An open quest or wait bubble takes precedence: nothing is added or removed while
            // either exists, even for a null Idea.
            if (this.ParentObject.pPhysics.Skeleton.HasNamedBone("QuestBubble"))
            {
                return;
            }
            if (this.ParentObject.pPhysics.Skeleton.HasNamedBone("WaitBubble"))
            {
                return;
            }
            if (Idea == null)
            {
                this.ParentObject.pPhysics.Skeleton.DestroyNamedBone("ThoughtBubble");
                this.ParentObject.pPhysics.Skeleton.DestroyNamedBone("ThoughtBubbleContents");
            }
            else
            {
                // Created only once, so repeated non-null ideas leave the existing bubble bone
                // alone.
                if (!this.ParentObject.pPhysics.Skeleton.HasNamedBone("ThoughtBubble"))
                {
                    var value = this.ParentObject.pPhysics.Skeleton.AddNamedBone("ThoughtBubble", SpriteManager.Instance.CreateCollidableSprite("TownUIAtlas1,thought_bubble"), true);
                    value.bFlippable = false;
                    // The bubble sits 80 units above the actor at z -500. The contents use -501,
                    // which keeps the two layers at distinct depths.
                    this.ParentObject.pPhysics.Skeleton.NamedBones["ThoughtBubble"].Offset = new Vector3(0f, 80f, -500f);
                    // The bone object's name carries the tap command plus this actor's ID, tying
                    // the bubble to this villager.
                    this.ParentObject.pPhysics.Skeleton.NamedBones["ThoughtBubble"].BoneObject.name = "TapCommand-ClickThoughtBubble:" + this.ParentObject.ID;
                }
                if (!this.ParentObject.pPhysics.Skeleton.HasNamedBone("ThoughtBubbleContents"))
                {
                    // By default the contents are a question mark at full scale with no extra
                    // offset. The branches below swap sprite, scale and offset, and the first
                    // match wins.
                    Vector3 vector = new Vector3(0f, 0f, 0f);
                    string value = "TownBaseAtlas1,question_mark";
                    float num = 1f;
                    if (this.ParentObject.Blueprint == "TownSlime" && Rules.GetGamestateInt("SpencerChat", 0) == 0)
                    {
                        // Before SpencerChat is set, the slime shows a scroll at half scale;
                        // afterwards it shows a grey scroll.
                        value = "BaseItemAtlas1,Scroll";
                        num = 0.5f;
                    }
                    else if (this.ParentObject.Blueprint == "TownSlime" && Rules.GetGamestateInt("SpencerChat", 0) != 0)
                    {
                        value = "BaseAtlas1,GreyScroll";
                        num = 0.5f;
                    }
                    else if (this.ParentObject.Blueprint == "TownPinkWisp" && !QuestManager.HasQuest("Yule1"))
                    {
                        // A pink wisp before Yule1 is taken shows a present at 0.75 scale, raised
                        // 12 units.
                        value = "ChristmasAtlas,Present";
                        num = 0.75f;
                        vector = new Vector3(0f, 12f, 0f);
                    }
                    else if (this.ParentObject.Blueprint == "TownPinkWisp" && QuestManager.HasQuest("Yule1") && YulePresent.BuildPresentList(false).Count == 8)
                    {
                        // With Yule1 active, the branches are checked in this order. A present
                        // list of exactly 8 gives this exclamation mark. Otherwise, 8 built
                        // presents give the present icon. Any other non-empty list gives the grey
                        // mark. An empty list with fewer than 8 built falls back to the question
                        // mark.
                        value = "TownBaseAtlas1,ex_mark";
                        num = 0.75f;
                        vector = new Vector3(-2f, 6f, 0f);
                    }
                    else if (this.ParentObject.Blueprint == "TownPinkWisp" && QuestManager.HasQuest("Yule1") && YulePresent.PresentsBuilt() == 8)
                    {
                        value = "ChristmasAtlas,Present";
                        num = 0.75f;
                        vector = new Vector3(0f, 12f, 0f);
                    }
                    else if (this.ParentObject.Blueprint == "TownPinkWisp" && QuestManager.HasQuest("Yule1") && YulePresent.BuildPresentList(false).Count > 0)
                    {
                        value = "TownBaseAtlas1,ex_mark_grey";
                        num = 0.75f;
                        vector = new Vector3(-2f, 6f, 0f);
                    }
                    // The contents are a centred sprite made with CreateSprite, while the bubble
                    // uses CreateCollidableSprite.
                    var value2 = this.ParentObject.pPhysics.Skeleton.AddNamedBone("ThoughtBubbleContents", SpriteManager.Instance.CreateSprite(value, exPlane.Anchor.MidCenter, false), true);
                    value2.bFlippable = false;
                    // The extra vector is added to the same 80-unit lift; the present, for
                    // example, ends at (0, 92, -501).
                    this.ParentObject.pPhysics.Skeleton.NamedBones["ThoughtBubbleContents"].Offset = new Vector3(0f, 80f, -501f) + vector;
                    // Scales the bone's transform in x and y only, so 0.5 halves the scroll while
                    // z stays 1.
                    this.ParentObject.pPhysics.Skeleton.NamedBones["ThoughtBubbleContents"]._BoneObject.transform.localScale = new Vector3(num, num, 1f);
                }
            }
        }

        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "AITownFrame")
            {
                // Raised every frame, before the timer check and whatever the timer's value.
                this.ParentObject.FireEvent("Thinking");
                if (this.NextThought <= 0f)
                {
                    // The new delay is set before Think runs, so Think's own overrides replace it.
                    this.NextThought = Rules.Random(45, 70);
                    // A bubble appears when Rules.Random(1, 15) is below 3, or always for actors
                    // tagged AlwaysThink whose "Think_" plus blueprint gamestate is still 0.
                    // Otherwise any bubble is cleared.
                    if (Rules.Random(1, 15) < 3 || (this.ParentObject.HasTag("AlwaysThink") && Rules.GetGamestateInt("Think_" + this.ParentObject.Blueprint, 0) == 0))
                    {
                        this.Think("Hey");
                    }
                    else
                    {
                        this.Think(null);
                    }
                }
                else if (this.NextThought > 0f)
                {
                    this.NextThought -= Time.deltaTime;
                }
                // While WaitTime is positive the villager stands still; walking, including
                // finishing a trip, resumes only once it runs out.
                if (this.WaitTime > 0f)
                {
                    this.WaitTime -= Time.deltaTime;
                }
                else
                {
                    // A new target is chosen only when none is set and the actor occupies a cell.
                    if (this.DestinationCell == null && this.ParentObject.CurrentCell != null)
                    {
                        string tag = this.ParentObject.GetBlueprint().GetTag("TownAnchor", string.Empty);
                        if (tag != null)
                        {
                            Actor actor = TownController.Instance.FindBuilding(tag);
                            // More than 5 cells from its anchor building, 95 of 100 rolls step
                            // back toward it. Otherwise the step falls to a random neighbour.
                            if (actor != null && (float)actor.CellDistanceTo(this.ParentObject.CurrentCell.x, this.ParentObject.CurrentCell.y) > 5f && Rules.Random(1, 100) <= 95)
                            {
                                // The four checks run in sequence, and a later one overwrites an
                                // earlier one, so the y checks decide when both axes are off by
                                // more than 3. For example, x 10 past the anchor gives SW or NW,
                                // but if y is also 4 below, NW or NE wins.
                                if (this.ParentObject.CurrentCell.x > actor.CurrentCell.x + 3)
                                {
                                    if (Rules.Random(1, 100) <= 50)
                                    {
                                        this.DestinationCell = ((TownCell)this.ParentObject.CurrentCell).GetIsoCellFromDirection("SW");
                                    }
                                    else
                                    {
                                        this.DestinationCell = ((TownCell)this.ParentObject.CurrentCell).GetIsoCellFromDirection("NW");
                                    }
                                }
                                if (this.ParentObject.CurrentCell.x < actor.CurrentCell.x - 3)
                                {
                                    if (Rules.Random(1, 100) <= 50)
                                    {
                                        this.DestinationCell = ((TownCell)this.ParentObject.CurrentCell).GetIsoCellFromDirection("SE");
                                    }
                                    else
                                    {
                                        this.DestinationCell = ((TownCell)this.ParentObject.CurrentCell).GetIsoCellFromDirection("NE");
                                    }
                                }
                                if (this.ParentObject.CurrentCell.y > actor.CurrentCell.y + 3)
                                {
                                    if (Rules.Random(1, 100) <= 50)
                                    {
                                        this.DestinationCell = ((TownCell)this.ParentObject.CurrentCell).GetIsoCellFromDirection("SW");
                                    }
                                    else
                                    {
                                        this.DestinationCell = ((TownCell)this.ParentObject.CurrentCell).GetIsoCellFromDirection("SE");
                                    }
                                }
                                if (this.ParentObject.CurrentCell.y < actor.CurrentCell.y - 3)
                                {
                                    if (Rules.Random(1, 100) <= 50)
                                    {
                                        this.DestinationCell = ((TownCell)this.ParentObject.CurrentCell).GetIsoCellFromDirection("NW");
                                    }
                                    else
                                    {
                                        this.DestinationCell = ((TownCell)this.ParentObject.CurrentCell).GetIsoCellFromDirection("NE");
                                    }
                                }
                            }
                            // Falls back to a random neighbour when the anchor is missing or near,
                            // the roll failed, or no coordinate is more than 3 away.
                            if (this.DestinationCell == null)
                            {
                                this.DestinationCell = ((TownCell)this.ParentObject.CurrentCell).GetRandomAdjacentCell();
                            }
                        }
                        // A target cell with a building or in the river is discarded. The villager
                        // stays put this frame and tries again on the next one.
                        if (this.DestinationCell != null && this.DestinationCell.Building != null)
                        {
                            this.DestinationCell = null;
                        }
                        if (this.DestinationCell != null && TownMap.InRiver(this.DestinationCell.x, this.DestinationCell.y))
                        {
                            this.DestinationCell = null;
                        }
                    }
                    if (this.DestinationCell != null && this.DestinationCell != this.ParentObject.CurrentCell)
                    {
                        // Facing follows whether the target lies left of the actor. The TownFlip
                        // tag swaps which flip setting each side uses.
                        if (this.DestinationCell.Center.x < this.ParentObject.pPhysics.Position2D.x)
                        {
                            if (this.ParentObject.HasTag("TownFlip"))
                            {
                                this.ParentObject.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
                            }
                            else
                            {
                                this.ParentObject.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Unflipped;
                            }
                        }
                        else if (this.ParentObject.HasTag("TownFlip"))
                        {
                            this.ParentObject.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Unflipped;
                        }
                        else
                        {
                            this.ParentObject.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
                        }
                        // Optional per-blueprint offsets shift the walk target from the cell
                        // centre and stay zero when their tag is empty. X is parsed as a decimal
                        // in the current culture, Y and Z as integers.
                        int num = 0;
                        float num2 = 0f;
                        int num3 = 0;
                        string tag2 = this.ParentObject.GetBlueprint().GetTag("YCellOffset", string.Empty);
                        if (tag2 != string.Empty)
                        {
                            num = Convert.ToInt32(tag2);
                        }
                        string tag3 = this.ParentObject.GetBlueprint().GetTag("XCellOffset", string.Empty);
                        if (tag3 != string.Empty)
                        {
                            num2 = (float)Convert.ToDouble(tag3, System.Globalization.CultureInfo.CurrentCulture);
                        }
                        string tag4 = this.ParentObject.GetBlueprint().GetTag("ZCellOffset", string.Empty);
                        if (tag4 != string.Empty)
                        {
                            num3 = Convert.ToInt32(tag4);
                        }
                        // Walking continues until within 4 units of the offset target.
                        // Vector3.MoveTowards caps each step at WalkSpeed × deltaTime and does not
                        // overshoot.
                        if (Vector3.Distance(this.DestinationCell.Center + new Vector3(num2, num, num3), this.ParentObject.pPhysics.Position) > 4f)
                        {
                            this.ParentObject.pPhysics.Position = Vector3.MoveTowards(this.ParentObject.pPhysics.Position, this.DestinationCell.Center + new Vector3(num2, num, num3), this.WalkSpeed * Time.deltaTime);
                            if (!this.bWalking)
                            {
                                this.bWalking = true;
                                this.ParentObject.pPhysics.Skeleton.PlaySpriterTagAnimation("Animation_Walk", null);
                                (this.ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).bForceLoop = true;
                            }
                        }
                        else
                        {
                            // On arrival the current cell is updated, the idle animation plays and
                            // a 0–4 s wait starts. Clearing bWalking makes the next trip restart
                            // the walk animation.
                            this.ParentObject.CurrentCell = DestinationCell;
                            this.DestinationCell = null;
                            this.ParentObject.pPhysics.Skeleton.PlaySpriterTagAnimation("Animation_Idle", null);
                            this.WaitTime = Rules.Random(0, 4);
                            this.bWalking = false;
                        }
                    }
                }
                return true;
            }
            // Branches on blueprint and Yule1 state; only the first matching branch runs.
            if (E.ID == "ThoughtBubbleClicked")
            {
                // First talk with the pink wisp: the bubble is cleared, and Yule1 is added only
                // after the intro chat finishes.
                if (this.ParentObject.Blueprint == "TownPinkWisp" && !QuestManager.HasQuest("Yule1"))
                {
                    this.Think(null);
                    ViewManager.Manager.QuickChat("YuletideIntro", delegate
                    {
                        QuestManager.AddQuest("Yule1");
                    }, false);
                }
                else if (this.ParentObject.Blueprint == "TownPinkWisp" && QuestManager.HasQuest("Yule1") && YulePresent.BuildPresentList(false).Count == 8)
                {
                    // With exactly 8 presents listed, the bubble is cleared and the Yuletide3 chat
                    // plays.
                    this.Think(null);
                    ViewManager.Manager.QuickChat("Yuletide3", null, false);
                }
                else if (this.ParentObject.Blueprint == "TownPinkWisp" && QuestManager.HasQuest("Yule1") && YulePresent.PresentsBuilt() == 8)
                {
                    this.Think(null);
                    // Each step runs in the previous one's callback: unlock and add the costume
                    // and set the reward dungeon, then complete the quest. Next come the
                    // YuletideEnd2 chat and the switch to PickReward, and last the YuletideEnd3
                    // chat and removal of the wisp.
                    ViewManager.Manager.QuickChat("YuletideEnd", delegate
                    {
                        Rules.UnlockItem("Accessory_TutuvusCostume");
                        Rules.AddItem("Accessory_TutuvusCostume");
                        ViewPickReward.Dungeon = "Special:Christmas";
                        QuestManager.CompleteQuest("Yule1", delegate
                        {
                            ViewManager.Manager.QuickChat("YuletideEnd2", delegate
                            {
                                ViewManager.Manager.SetView("PickReward", null, delegate
                                {
                                    ViewManager.Manager.QuickChat("YuletideEnd3", null, false);
                                    TownController.Instance.FindVillager("TownPinkWisp").Destroy();
                                });
                            }, false);
                        });
                    }, false);
                }
                else if (this.ParentObject.Blueprint == "TownPinkWisp" && QuestManager.HasQuest("Yule1"))
                {
                    // With the quest active but neither count at 8, the chat depends on presents
                    // built and listed. The bubble is left in place here.
                    if (YulePresent.PresentsBuilt() == 0)
                    {
                        if (YulePresent.BuildPresentList(false).Count == 0)
                        {
                            ViewManager.Manager.QuickChat("Yuletide5", null, false);
                        }
                        else
                        {
                            ViewManager.Manager.QuickChat("Yuletide4", null, false);
                        }
                    }
                    else
                    {
                        ViewManager.Manager.QuickChat("Yuletide6", null, false);
                    }
                }
                else if (this.ParentObject.Blueprint == "TownSlime")
                {
                    // Before tutorial stage 22, clicks on the slime do nothing.
                    if (TownController.Instance.TutorialStage < 22)
                    {
                        return true;
                    }
                    // Read before the flag is set to 1, so the Tutorial1_End chat is skippable
                    // only when SpencerChat was already 1.
                    bool bSkippable = Rules.GetGamestateInt("SpencerChat", 0) == 1;
                    Rules.SetGamestateInt("SpencerChat", 1);
                    this.Think(null);
                    // The history sequence runs as callbacks: a chat, then a banner and a 3-second
                    // fade, then the tutorial end chat, and finally a return to Town with a second
                    // chat.
                    ViewManager.Manager.QuickChat("SpencerHistory1", delegate
                    {
                        ViewEffects.FloatingBannerText("10,000 years later, on an alternate timeline...");
                        ViewManager.Manager.GetView<ViewFadeToBlack>().Show(delegate
                        {
                            ViewManager.Manager.QuickChat("Tutorial1_End", delegate
                            {
                                ViewManager.Manager.SetView("Town");
                                ViewManager.Manager.QuickChat("SpencerHistory2", null, false);
                            }, bSkippable);
                        }, 3f, "DestroyedForestAtlas,broken_forest_retina");
                    }, false);
                }
                else
                {
                    if (this.ParentObject.Blueprint != "TownPinkWisp")
                    {
                        // Other villagers show a floating saying chosen for their blueprint, then
                        // clear their bubble.
                        ViewEffects.FloatingChatText(this.ParentObject, VillagerChatManager.GetSaying(this.ParentObject.Blueprint).Text);
                    }
                    this.Think(null);
                }
            }
            // Events not handled above also return true.
            return true;
        }
    }
}
