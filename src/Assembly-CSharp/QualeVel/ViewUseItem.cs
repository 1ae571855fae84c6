/*
 * Shows a dialog for one item with Use, Keep and Discard choices, and applies the chosen outcome
 * to the player and the current map. CreateControls must build the dialog before Item is set,
 * because the Item setter fills the title and image and the Text setter clips the description and
 * resizes the dialog. Accept/Wait on the selected button and the Z/X/C keys all go through the
 * view manager as "Use", "Keep" or "Discard", which OnCommand handles. Most Use branches apply an
 * effect and return to the "Dungeon" view. Fireball and teleport scrolls instead hand control to
 * the shared "TargetedAbility" view through delegates. The shared static LuckyCoinState and the
 * controller's ItemSlot and UsesLeft hold the state that persists beyond the dialog.
 */
namespace QualeVel
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using QualeVel.Particles;
    using QualeVel.Parts;
    
    internal class ViewUseItem : View
    {
        /// <summary>
        /// Blueprint key of the shown item. Assigning this field directly skips the setter, so the
        /// dialog contents are not refreshed.
        /// </summary>
        public string _Item;

        /// <summary>
        /// True when the item comes from the player's item slot. It decides whether Use and Discard
        /// clear ItemSlot, whether Keep stores the item, and whether a cancelled targeted scroll
        /// launches its image back toward the player.
        /// </summary>
        public bool InventoryItem = true;

        public string _Text = string.Empty;

        public string OldView = "Town";

        private string Command;

        /// <summary>
        /// Shared by all instances and raised on each EnterView while the player has the lucky coin
        /// part. Only the exact value 1 turns Discard into "Reroll". Nothing in this class resets
        /// it, so a second entry with the part gives 2 and the label returns to "Cash".
        /// </summary>
        public static int LuckyCoinState;
        
        public string Text
        {
            get
            {
                return this._Text;
            }

            set
            {
                this._Text = value;
                // a is the pixel width the description is clipped to: 400 normally, 505 on small
                // form factor screens.
                int a = 400;
                if (Rules.IsSmallFormFactor())
                {
                    a = 505;
                }

                (this["Dialog"]["Text"] as ViewLabel).Text = ViewChat.ClipText(this.Text, (this["Dialog"]["Text"] as ViewLabel).Font, a, true);
                // The dialog width is 64 + text width + 140, and the height is 158 + text height +
                // the sprite border's top and bottom. For example, text 300 wide gives a width of
                // 504.
                float h = 64f;
                float b;
                Rect c = (this["Dialog"]["Text"] as ViewLabel).Font.boundingRect;
                b = h + c.width + 140f;
                float d = 158f + (this["Dialog"]["Text"] as ViewLabel).Font.boundingRect.height + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.top + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.bottom;
                this["Dialog"].Width = b;
                this["Dialog"].Height = d;
                // On small form factor screens the width ignores the text: the image is 750 wide
                // and the dialog Width is 650. Only the height still follows the text.
                if (Rules.IsSmallFormFactor())
                {
                    this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().width = 750f;
                    this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().height = d;
                    this["Dialog"].Width = 650f;
                    b = 750f;
                }
                else
                {
                    this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().width = b;
                    this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().height = d;
                }

                // Commit pushes the new sprite size, and InternalLayout then repositions the
                // children against the resized dialog.
                this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().Commit();
                this.InternalLayout(false);
            }
        }
        
        public string Item
        {
            get
            {
                return this._Item;
            }

            set
            {
                // Both setters index the "Dialog" children, so this only works after
                // CreateControls. The title and image come from the blueprint's DisplayName and
                // Image tags.
                this.Text = Rules.GetItemDescription(value);
                (this["Dialog"]["Title"] as ViewLabel).Text = QualeVel.ActorFactory.Factory.Blueprints[value].GetTag("DisplayName", string.Empty);
                (this["Dialog"]["Image"] as ViewImage).Image = QualeVel.ActorFactory.Factory.Blueprints[value].GetTag("Image", string.Empty);
                this._Item = value;
            }
        }

        public override void EnterView()
        {
            string text = "Cash";

            // The count rises on every entry while the player has the part, not once per item.
            if (QualeVel.AdventureController.Controller.Player.HasPart("AccessorymodLuckyCoin"))
            {
                QualeVel.ViewUseItem.LuckyCoinState++;
            }

            // The Discard caption is set before base.EnterView runs.
            if (ViewUseItem.LuckyCoinState == 1)
                text = "Reroll";
            else
                text = "Cash";

            (this["Dialog"]["Discard"] as QualeVel.ViewGenericButton).Text = text;
            base.EnterView();
        }

        public override void AfterEnterView()
        {
            // The navigation grid is a single row in on-screen order. Keep is preselected, so an
            // Accept without moving keeps the item.
            this.SetNavGrid(new string[,] { { "Dialog,Use", "Dialog,Keep", "Dialog,Discard" } });
            this.SelectDefault("Dialog,Keep");
        }
        
        public override void CreateControls()
        {
            // The button commands carry a "Command-" prefix that Update strips before firing.
            // Discard starts as "Cash" and EnterView relabels it.
            this.AddControl("Dialog", new ImagePanelControl("GenericDialog", ViewControlAnchor.MidCenter, new Vector3(0, 0), "Command-Back"));
            if (Rules.IsSmallFormFactor())
            {
                this["Dialog"].AddChild("Use", new QualeVel.ViewGenericButton("Use", 240, 100, ViewControlAnchor.BotCenter, new Vector3(-250f, -30f, -1), "Command-Use", string.Empty, true));
                this["Dialog"].AddChild("Keep", new QualeVel.ViewGenericButton("Keep", 240, 100, ViewControlAnchor.BotCenter, new Vector3(0, -30f, -1), "Command-Keep", string.Empty, true));
                this["Dialog"].AddChild("Discard", new QualeVel.ViewGenericButton("Cash", 240, 100, ViewControlAnchor.BotCenter, new Vector3(250f, -30f, -1), "Command-Discard", string.Empty, true));
            }
            else
            {
                this["Dialog"].AddChild("Use", new QualeVel.ViewGenericButton("Use", 128, 64, ViewControlAnchor.BotCenter, new Vector3(-150f, 30f, -1), "Command-Use", string.Empty, true));
                this["Dialog"].AddChild("Keep", new QualeVel.ViewGenericButton("Keep", 128, 64, ViewControlAnchor.BotCenter, new Vector3(0, 30f, -1), "Command-Keep", string.Empty, true));
                this["Dialog"].AddChild("Discard", new QualeVel.ViewGenericButton("Cash", 128, 64, ViewControlAnchor.BotCenter, new Vector3(150f, 30f, -1), "Command-Discard", string.Empty, true));
            }

            // On small form factor screens the image shifts 20 to the right (x 40 instead of 20),
            // and the text shifts 40 to the left (x -8 instead of 32).
            int a = 0;
            if (Rules.IsSmallFormFactor())
            {
                a += 20;
            }

            this["Dialog"].AddChild("Image", new ViewImage("BaseItemAtlas1,RedPotion", exPlane.Anchor.TopRight, QualeVel.ViewControlAnchor.TopRight, new Vector3(20f + a, -50f, -1f), false, 1f, null, false));
            this["Dialog"].AddChild("Title", new ViewLabel(string.Empty, ViewLabelSize.Medium, QualeVel.ViewControlAnchor.TopCenter, new Vector3(0f, -20, -1), 0f));
            (this["Dialog"]["Title"] as ViewLabel).SetBrown();
            int b = 0;
            if (Rules.IsSmallFormFactor())
            {
                b = -40;
            }

            this["Dialog"].AddChild("Text", new ViewLabel(string.Empty, ViewLabelSize.Medium, QualeVel.ViewControlAnchor.TopLeft, new Vector3(32f + b, -120f, -1f), 0f));
        }

        public override void Update()
        {
            // The selected control's command has its prefix removed, so "Command-Keep" fires
            // "Keep". With nothing selected, or a selection without a command, the input is
            // ignored.
            if (InputManager.GetInputDown("Accept") || InputManager.GetInputDown("Wait"))
            {
                if (this.CurrentlySelected == null || this.CurrentlySelected.SelectedCommand == null)
                {
                    return;
                }

                QualeVel.ViewManager.Manager.FireCommand(this.CurrentlySelected.SelectedCommand.Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
            }
        }

        /// <summary>
        /// Z, X and C are direct shortcuts for Use, Keep and Discard. The method returns true only
        /// when one of them was handled.
        /// </summary>
        public override bool AnyKeyDown()
        {
            if (InputManager.GetKeyDown(KeyCode.Z))
            {
                this.Manager.FireCommand("Use");
                return true;
            }
            else if (InputManager.GetKeyDown(KeyCode.X))
            {
                this.Manager.FireCommand("Keep");
                return true;
            }
            else if (InputManager.GetKeyDown(KeyCode.C))
            {
                this.Manager.FireCommand("Discard");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each Use branch is its own if on Item, so only the matching branch acts. After the
        /// branches, the shared slot bookkeeping runs for every item except the fireball and
        /// teleport scrolls, which return early. Handled commands return false.
        /// </summary>
        public override bool OnCommand(string Command)
        {
            if (Command == "Use")
            {
                QualeVel.Actor Player = QualeVel.AdventureController.Controller.Player;
                // Beserk is applied only if absent, so a second potion does not add duration.
                // Haste and Hidden, by contrast, add to an existing effect's duration and refresh
                // the effect images.
                if (this.Item == "BeserkerPotion")
                {
                    if (!QualeVel.AdventureController.Controller.Player.HasEffect("Beserk"))
                    {
                        QualeVel.AdventureController.Controller.Player.ApplyEffect(new QualeVel.Parts.Beserk(15));
                    }

                    QualeVel.AdventureController.Controller.Player.PlaySound("glug");
                    this.Manager.SetView("Dungeon");
                }

                if (this.Item == "HastePotion")
                {
                    if (!QualeVel.AdventureController.Controller.Player.HasEffect("Hasted"))
                    {
                        QualeVel.AdventureController.Controller.Player.ApplyEffect(new QualeVel.Parts.Hasted(30));
                    }
                    else
                    {
                        QualeVel.AdventureController.Controller.Player.GetEffect("Hasted").Duration += 30;
                        QualeVel.AdventureController.Controller.Player.UpdateEffectImages();
                    }

                    QualeVel.AdventureController.Controller.Player.PlaySound("glug");
                    this.Manager.SetView("Dungeon");
                }

                if (this.Item == "StoneskinPotion")
                {
                    // StoneHealth is raised to at least 6 and is never lowered. For example, 2
                    // becomes 6 and 8 stays 8.
                    if (Player.GetPart<QualeVel.Parts.Combat>().StoneHealth < 6)
                    {
                        Player.GetPart<QualeVel.Parts.Combat>().StoneHealth = 6;
                    }

                    QualeVel.AdventureController.Controller.Player.PlaySound("glug");
                    this.Manager.SetView("Dungeon");
                }

                if (this.Item == "HealthPotion")
                {
                    // Health is set straight to the _MaxHealth field. The goat's milk branch does
                    // the same and also sets Stamina to 5.
                    QualeVel.AdventureController.Controller.Player.GetPart<QualeVel.Parts.Combat>().Health = QualeVel.AdventureController.Controller.Player.GetPart<QualeVel.Parts.Combat>()._MaxHealth;
                    QualeVel.AdventureController.Controller.Player.PlaySound("glug");
                    this.Manager.SetView("Dungeon");
                }

                if (this.Item == "GoatsMilk")
                {
                    QualeVel.AdventureController.Controller.Player.GetPart<QualeVel.Parts.Combat>().Health = QualeVel.AdventureController.Controller.Player.GetPart<QualeVel.Parts.Combat>()._MaxHealth;
                    QualeVel.AdventureController.Controller.Stamina = 5;
                    QualeVel.AdventureController.Controller.Player.PlaySound("glug");
                    this.Manager.SetView("Dungeon");
                }

                if (this.Item == "StaminaPotion")
                {
                    QualeVel.AdventureController.Controller.Stamina = 5;
                    QualeVel.AdventureController.Controller.Player.PlaySound("glug");
                    this.Manager.SetView("Dungeon");
                }

                if (this.Item == "InvisibilityPotion")
                {
                    if (!QualeVel.AdventureController.Controller.Player.HasEffect("Hidden"))
                    {
                        QualeVel.AdventureController.Controller.Player.ApplyEffect(new QualeVel.Effects.Hidden(50));
                    }
                    else
                    {
                        QualeVel.AdventureController.Controller.Player.GetEffect("Hidden").Duration += 50;
                        QualeVel.AdventureController.Controller.Player.UpdateEffectImages();
                    }

                    // Here the view switches before the sound plays, which reverses the order used
                    // by the other potions.
                    this.Manager.SetView("Dungeon");
                    QualeVel.AdventureController.Controller.Player.PlaySound("glug");
                }

                // Every cell returned for distance 5 plays ice with a random delay of
                // Random(10,100)/100 seconds, roughly 0.1 to 1.0. Each non-player combat object on
                // those cells is Frozen for 11.
                if (this.Item == "FrostyConeScroll")
                {
                    foreach (QualeVel.Cell C in Player.CurrentCell.GetAdjacentCells(5, false))
                    {
                        C.PlayOneoffAnimation("spells/groundice", Rules.Random(10, 100) / 100f, new Vector3(0, 0, -50), null, false);
                        if (C.CombatObject != null && !C.CombatObject.IsPlayer())
                        {
                            C.CombatObject.ApplyEffect(new QualeVel.Parts.Frozen(11));
                        }
                    }

                    Player.PlaySound("Crystal1");
                    AdventureController.Controller.Views.SetView("Dungeon");
                }

                // Configures the shared targeting view (range 7, radius 1, directional) and
                // subscribes handlers with +=. It returns false before the shared bookkeeping, so
                // an inventory slot is cleared only inside the direction handler after the blast.
                if (this.Item == "FireballScroll")
                {
                    (AdventureController.Controller.Views["TargetedAbility"] as QualeVel.ViewTargetedAbility).Range = 7;
                    (AdventureController.Controller.Views["TargetedAbility"] as QualeVel.ViewTargetedAbility).Radius = 1;
                    (AdventureController.Controller.Views["TargetedAbility"] as QualeVel.ViewTargetedAbility).Shape = TargetedAbilityShape.Direction;
                    (AdventureController.Controller.Views["TargetedAbility"] as QualeVel.ViewTargetedAbility).OnSelectedDirection += delegate(string Direction)
                    {
                        ViewManager.Manager.SetView("Dungeon");
                        // bFreeze stays false, so every cell gets Flames and no Frozen or extra
                        // health loss is applied below.
                        bool bFreeze = false;
    
                        Player.PlaySound("Blast1");
                        List<Cell> CHits = new List<Cell>();
                        float Delay = 0f;
                        int Num = 0;
                        Cell Current = Player.CurrentCell;
                        // Every step widens the beam by one cell on each side, giving a three-wide
                        // strip up to 7 cells long: at most 21 cells.
                        int[] iAmtUp = new int[] { 1, 1, 1, 1, 1, 1, 1 };
                        int[] iAmtDn = new int[] { 1, 1, 1, 1, 1, 1, 1 };
                        int RandAmt = Rules.Random(0, 1);
                        // Walks up to 7 cells in the chosen direction and stops at the first null
                        // neighbour, such as the map edge.
                        for (int S = 0; S < 7; S++)
                        {
                            Current = Current.GetCellFromDirection(Direction);
                            if (Current == null)
                            {
                                break;
                            }
                                                        
                            CHits.Add(Current);
                            // A north/south beam widens east and west, and any other direction
                            // widens north and south. The centre cell is added before its side
                            // cells, so CHits holds one row per step.
                            if (Direction.ToUpper() == "N" || Direction.ToUpper() == "S")
                            {
                                Cell Up = Current;
                                for (int i = 0; i < iAmtUp[S]; i++)
                                {
                                    if (Up.GetCellFromDirection("E") != null)
                                        CHits.Add(Up.GetCellFromDirection("E"));
                                    Up = Up.GetCellFromDirection("E");
                                }
                                Up = Current;
                                for (int i = 0; i < iAmtDn[S]; i++)
                                {
                                    if (Up.GetCellFromDirection("W") != null)
                                        CHits.Add(Up.GetCellFromDirection("W"));
                                    Up = Up.GetCellFromDirection("W");
                                }
                            }
                            else
                            {
                                Cell Up = Current;
                                for (int i = 0; i < iAmtUp[S]; i++)
                                {
                                    if (Up.GetCellFromDirection("N") != null)
                                        CHits.Add(Up.GetCellFromDirection("N"));
                                    Up = Up.GetCellFromDirection("N");
                                }
                                Up = Current;
                                for (int i = 0; i < iAmtDn[S]; i++)
                                {
                                    if (Up.GetCellFromDirection("S") != null)
                                        CHits.Add(Up.GetCellFromDirection("S"));
                                    Up = Up.GetCellFromDirection("S");
                                }
                            }
                        }

                        List<Actor> CObject = new List<Actor>();
                        foreach (Cell C in CHits)
                        {
                            if (bFreeze)
                            {
                                C.PlayOneoffAnimation("spells/groundice", Delay, new Vector3(0, 0, -50), null, false);
                            }
                            else
                            {
                                C.Flames(Delay, false);
                            }


                            // The delay rises by 0.1 after every third cell. Because rows are
                            // three cells, the first row ignites at 0, the next at 0.1, and so on.
                            Num++;
                            if (Num >= 3)
                            {
                                Num = 0;
                                Delay += 0.1f;
                            }
                            
                            // CObject removes duplicate actors, so an actor found on several hit
                            // cells is processed once.
                            if (C.CombatObject != null && CObject.Contains(C.CombatObject) == false)
                            {
                                CObject.Add(C.CombatObject);
                            }
                        }
                        // For each actor, three weapon trigger events fire at its cell with random
                        // directions, then one Fire attack. A second Fire attack follows only if
                        // the actor is still alive.
                        foreach (Actor C in CObject)
                        {
                            Player.FireEvent(new ActorEvent("GenericWeaponTrigger", "Cell", C.CurrentCell, "Direction", Rules.GetRandomDirection()), false);
                            Player.FireEvent(new ActorEvent("FlamingWeaponTrigger", "Cell", C.CurrentCell, "Direction", Rules.GetRandomDirection()), false);
                            Player.FireEvent(new ActorEvent("FreezingWeaponTrigger", "Cell", C.CurrentCell, "Direction", Rules.GetRandomDirection()), false);
                            Player.pPhysics.AttackActor(null, C, 0, null, "Fire", 0);

                            if (!C.Dead)
                                Player.pPhysics.AttackActor(null, C, 0, null, "Fire", 0);
                            
                            if (!C.Dead)
                            {
                                if (bFreeze)
                                {
                                    C.ApplyEffect(new QualeVel.Parts.Frozen(2));
                                    C.GetPart<QualeVel.Parts.Combat>().Health -= Rules.Random(1, 2);
                                }
                            }
                        }
                        Player.PlaySpriterAnimation("blockhead/staff_attack");
                        // Marks the player as having acted once the blast resolves.
                        Player.pPhysics.bActed = true;

                        // The closure reads this.InventoryItem when it runs, not when it was
                        // subscribed. The teleport branch instead copies the value into a local.
                        if (InventoryItem)
                            AdventureController.Controller.ItemSlot = String.Empty;
                    };

                    (AdventureController.Controller.Views["TargetedAbility"] as QualeVel.ViewTargetedAbility).OnCancelled += delegate()
                    {
                        // On cancel, a non-inventory scroll starts a particle spliner from the
                        // player's cell toward the player's position, carrying the
                        // "Consumable:FireballScroll" tag.
                        if (!InventoryItem)
                            ParticleManager.AddSpliner(ActorFactory.Factory.Blueprints[Item].GetTag("Image", string.Empty), new Vector3(Player.CurrentCell.Center.x, Player.CurrentCell.Center.y + 32, 5f), new Vector3(Player.pPhysics.Position.x, Player.pPhysics.Position.y + 32, 5f), 0.85f + Rules.Random(1, 5) / 10f, "CollectLog", 1f, "Consumable:FireballScroll", default(Color), true);
                    };
                    AdventureController.Controller.Views.SetView("TargetedAbility");
                    return false;
                }

                if (this.Item == "PotteryScroll")
                {
                    // First, each non-player combat object within 7 that is not a BossDoor is
                    // destroyed and replaced by the first actor generated from
                    // "ScrollTransmuteJars".
                    int Count = 0;
                    foreach (Cell Cell in Player.CurrentCell.GetAdjacentCells(7, false))
                    {
                        if (Cell.CombatObject != null && !Cell.CombatObject.IsPlayer() && !Cell.CombatObject.HasPart("BossDoor"))
                        {
                            Cell.CombatObject.Destroy();
                            Cell.AddActor(EncounterManager.Encounters["ScrollTransmuteJars"].Generate()[0]);
                            Count++;
                        }
                    }
                    int i = 0;
                    // Then up to 3 extra jars go into unoccupied cells within 4. The loop stops at
                    // the third jar even if more cells are free.
                    foreach (Cell Cell in Player.CurrentCell.GetAdjacentCells(4, false))
                    {
                        if (Cell.IsUnoccupied())
                        {
                            Cell.AddActor(EncounterManager.Encounters["ScrollTransmuteJars"].Generate()[0]);
                            i++;
                            if (i >= 3)
                            {
                                break;
                            }
                        }
                    }

                    Player.PlaySound("Frozen");
                    AdventureController.Controller.Views.SetView("Dungeon");
                }

                if (this.Item == "IdentityCrisisPotion")
                {
                    // The default melee is selected and the "Blank" view is shown while the
                    // abilities are rebuilt.
                    AdventureController.Controller.SelectDefaultMelee();
                    AdventureController.Controller.Views.SetView("Blank");

                    // The first list holds 15 abilities for slots 1–3, and the second holds 5
                    // abilities for slot 4.
                    List<BaseAdventuringAbility> RangedAbilities = new List<BaseAdventuringAbility>();
                    List<BaseAdventuringAbility> TSlotAbilities = new List<BaseAdventuringAbility>();

                    RangedAbilities.Add(new ClassArcherAbilityShootArrow());
                    RangedAbilities.Add(new ClassArcherAbilityRoll());
                    RangedAbilities.Add(new ClassArcherAbilityPiercingShot());
                    RangedAbilities.Add(new ClassThiefAbilityJuke());
                    RangedAbilities.Add(new ClassThiefAbilityHideInShadows());
                    RangedAbilities.Add(new ClassThiefAbilityFireTrap());
                    RangedAbilities.Add(new ClassWarriorActivatedCleave());
                    RangedAbilities.Add(new ClassWarriorCharge());
                    RangedAbilities.Add(new ClassWarriorShieldWall());
                    RangedAbilities.Add(new ClassWizardMagicMissile());
                    RangedAbilities.Add(new ClassWizardTeleport());
                    RangedAbilities.Add(new ClassWizardSummonYeti());
                    RangedAbilities.Add(new ClassVampireAbilityDrainLife());
                    RangedAbilities.Add(new ClassVampireAbilityCapeSpin());
					RangedAbilities.Add(new ClassVampireAbilityEnthrall());

                    TSlotAbilities.Add(new ClassArcherAbilityMagicArrow());
                    TSlotAbilities.Add(new ClassThiefAbilityBackstab());
                    TSlotAbilities.Add(new ClassWarriorDervish());
                    TSlotAbilities.Add(new ClassWizardFireball());
                    TSlotAbilities.Add(new ClassVampireAbilityDecapitate());



                    // Slots 1–4 are replaced and slot 0 is left untouched. Slots 1–3 draw from the
                    // first list and remove each pick, so they never repeat. Slot 4 draws from the
                    // T-slot list. Every new ability inherits the previous slot's Level; for
                    // example, a level 3 slot stays level 3.
                    for (int i = 1; i <= 4; i++)
                    {
                        int Level = AdventureController.Controller.PlayerClass._Abilites[i].Level;
                        if (i == 4) //t-slot
                        {
                            int rand = Rules.Random(0, TSlotAbilities.Count - 1);
                            AdventureController.Controller.PlayerClass._Abilites[i] = TSlotAbilities[rand];
                            AdventureController.Controller.PlayerClass._Abilites[i].Level = Level;
                        }
                        else
                        {
                            int rand = Rules.Random(0, RangedAbilities.Count - 1);
                            AdventureController.Controller.PlayerClass._Abilites[i] = RangedAbilities[rand];
                            AdventureController.Controller.PlayerClass._Abilites[i].Level = Level;
                            RangedAbilities.RemoveAt(rand);
                        }
                    }
                    // FinalizeAbilities runs once all four slots are filled. The Dungeon view is
                    // then recreated so its controls are rebuilt from the new abilities.
                    AdventureController.Controller.PlayerClass.FinalizeAbilities();

                    ViewManager.Manager["Dungeon"].Recreate();
                    ViewEffects.ShakeView();
                    Player.CurrentCell.PlayOneoffAnimation("blockhead/smoke_puff", 0f, new Vector3(0f, -24f, -100f), null, false);
                    Player.PlaySound("poof");

                    AdventureController.Controller.Views.SetView("Dungeon");
                }

                if (this.Item == "ScrollSummoning")
                {
                    // Two or three copies of one encounter are summoned. Easy and Hard have their
                    // own lists, and any other difficulty uses the SAVAGE list.
                    int summonedCount = Rules.Random(2, 3);
                    string Encounter;
                    if (Rules.GetDifficulty() == "Easy")
                    {
                        Encounter = EncounterManager.RollOneFrom("SummoningScroll_EASY");
                    }
                    else if (Rules.GetDifficulty() == "Hard")
                    {
                        Encounter = EncounterManager.RollOneFrom("SummoningScroll_HARD");
                    }
                    else
                    {
                        Encounter = EncounterManager.RollOneFrom("SummoningScroll_SAVAGE");
                    }

                    // Cells within 2 are shuffled once. Each summon takes the first walkable,
                    // unoccupied cell in that order. The previous pick is now occupied, so later
                    // summons land elsewhere, and a summon with no free cell is skipped.
                    Cell[] rndArray = Wintellect.PowerCollections.Algorithms.RandomShuffle(Player.CurrentCell.GetAdjacentCells(2, false));
                    for (int j = 0; j < summonedCount; j++)
                    {
                        foreach (Cell Cell in rndArray)
                        {
                            if (Cell.IsWalkable() && Cell.IsUnoccupied())
                            {
                                Actor CObject2 = Cell.AddActor(Encounter);
                                // Summons are made non-hostile and scale up from zero over 2
                                // seconds.
                                CObject2.SetHostile(false);
                                iTween.ScaleFrom(CObject2.pPhysics.Skeleton.SkeletonRoot, new Vector3(0f, 0f, 1f), 2f, true);

                                Cell.PlayOneoffAnimation("blockhead/smoke_puff", 0f, new Vector3(0, -54f, -100f), null, false);
                                break;
                            }
                        }
                    }

                    Player.PlaySound("teleport");
                    AdventureController.Controller.Views.SetView("Dungeon");
                }

                if (this.Item == "ScrollEnthrallment")
                {
                    // Uses the default adjacency. Each non-player, non-boss combat object found
                    // there stops being hostile.
                    foreach (Cell Cell2 in Player.CurrentCell.GetAdjacentCells())
                    {
                        if (Cell2.CombatObject != null && !Cell2.CombatObject.IsPlayer() && !Cell2.CombatObject.IsBoss())
                        {
                            Cell2.CombatObject.SetHostile(false);
                        }
                    }

                    Player.PlaySound("Enthrall");
                    AdventureController.Controller.Views.SetView("Dungeon");
                }

                if (this.Item == "ScrollWonder")
                {
                    string Object = AdventureController.GetRandomMonster();
                    int randomWonder = Rules.Random(8, 12);
                    Cell[] shuffledCells = Wintellect.PowerCollections.Algorithms.RandomShuffle(Player.CurrentCell.GetAdjacentCells(16, false));
                    // Places 8 to 12 random features with Place. A null result is skipped, so
                    // fewer may appear.
                    for (int w = 0; w < randomWonder; w++)
                    {
                        Actor CObject2 = AdventureController.Controller.Place(AdventureController.GetRandomFeature(), 1, null);
                        if (CObject2 != null)
                        {
                            CObject2.CurrentCell.PlayOneoffAnimation("blockhead/smoke_puff", 0f, new Vector3(0, -54f, -100f), null, false);
                            iTween.ScaleFrom(CObject2.pPhysics.Skeleton.SkeletonRoot, new Vector3(0f, 0f, 1f), 2f, true);
                        }
                    }
                    Player.PlaySound("poof");
                    Player.PlaySound("WindChimes1");
                    AdventureController.Controller.Views.SetView("Dungeon");
                    ViewEffects.ShakeView();
                }

                // Switches the shared targeting view to single-cell selection.
                if (this.Item == "TeleportScroll")
                {
                    (AdventureController.Controller.Views["TargetedAbility"] as QualeVel.ViewTargetedAbility).Shape = TargetedAbilityShape.Cell;
                    // InventoryItem is copied now, so both handlers use the value from the moment
                    // the scroll was used.
                    bool bInventoryItem = this.InventoryItem;
                    (AdventureController.Controller.Views["TargetedAbility"] as QualeVel.ViewTargetedAbility).OnSelected += delegate(int x, int y)
                    {
                        // A null, occupied or unwalkable cell shows a banner and returns, leaving
                        // the view unchanged and the slot uncleared.
                        Cell Cell = AdventureController.Controller.CurrentMap.Cells[x, y];
                        if (Cell == null || Cell.CombatObject != null || !Cell.IsWalkable())
                        {
                            ViewEffects.FloatingBannerText("You can only teleport to visible, empty tiles.");
                            return;
                        }


                        // The move additionally requires Wall == 0. The player is added to the new
                        // cell, the camera centres there, and the same "AfterWizardTeleport" event
                        // the class ability uses is fired.
                        if (Cell != null && Cell.CombatObject == null && Cell.Wall == 0)
                        {
                            Cell.AddActor(AdventureController.Controller.Player);
                            AdventureController.Controller.Player.pPhysics.HurryWalk();
                            Cell.CenterCamera();
                            AdventureController.Controller.Player.PlaySound("teleport");
                            AdventureController.Controller.Player.FireEvent("AfterWizardTeleport");
                            iTween.ScaleFrom(Player.pPhysics.Skeleton.SkeletonRoot, new Vector3(0, 0, 1), 0.5f, true);
                            Player.CurrentCell.PlayOneoffAnimation("blockhead/wizard_teleport", 0f, new Vector3(0, -54f, -100f), null, false);
                        }

                        // An inventory slot is cleared whether or not the move happened, as long
                        // as the first check passed.
                        if (bInventoryItem)
                        {
                            AdventureController.Controller.ItemSlot = string.Empty;
                        }
                        AdventureController.Controller.Views.SetView("Dungeon");
                    };
                    (AdventureController.Controller.Views["TargetedAbility"] as QualeVel.ViewTargetedAbility).OnCancelled += delegate()
                    {
                        // On cancel, a non-inventory scroll starts the same spliner, tagged
                        // "Consumable:TeleportScroll".
                        if (!bInventoryItem)
                            ParticleManager.AddSpliner(ActorFactory.Factory.Blueprints[Item].GetTag("Image", string.Empty), new Vector3(Player.CurrentCell.Center.x, Player.CurrentCell.Center.y + 32, 5f), new Vector3(Player.pPhysics.Position.x, Player.pPhysics.Position.y + 32, 5f), 0.85f + Rules.Random(1, 5) / 10f, "CollectLog", 1f, "Consumable:TeleportScroll", default(Color), true);
                    };
                    AdventureController.Controller.Views.SetView("TargetedAbility");
                    return false;
                }

                if (this.Item == "TreasureFindScroll")
                {
                    AdventureController.Controller.Player.PlaySound("teleport");
                    // Scans every map cell and marks a cell visible when any of its actors'
                    // blueprints has a "Chest" tag.
                    for (int x = 0; x < AdventureController.Controller.CurrentMap.Width; x++)
                    {
                        for (int y = 0; y < AdventureController.Controller.CurrentMap.Height; y++)
                        {
                            foreach (Actor a in AdventureController.Controller.CurrentMap.Cells[x, y].Actors)
                            {
                                if (a.GetBlueprint().Tags.ContainsKey("Chest"))
                                {
                                    AdventureController.Controller.CurrentMap.Cells[x, y].Visible = true;
                                }
                            }
                        }
                    }

                    this.Manager.SetView("Dungeon");
                }

                // Inventory bookkeeping for the remaining items. With UsesLeft 3 it drops to 2 and
                // the Dungeon label reads "Name (2 sips)". With UsesLeft 1 or less the slot is
                // emptied instead.
                if (this.InventoryItem)
                {
                    if (AdventureController.Controller.UsesLeft > 1)
                    {
                        AdventureController.Controller.UsesLeft--;
                        // The label sits several levels deep in the Dungeon view, so a failed
                        // lookup is logged rather than thrown.
                        try
                        {
                            (ViewManager.Manager["Dungeon"]["ItemButton"]["Item"]["ItemText"] as ViewLabel).Text = QualeVel.ActorFactory.Factory.Blueprints[this.Item].GetTag("DisplayName", string.Empty) + " (" + AdventureController.Controller.UsesLeft + " sips)";
                        }
                        catch (System.Exception E)
                        {
                            UnityEngine.Debug.Log("Error in alchemical uses " + E.ToString());
                        }
                    }
                    else
                    {
                        AdventureController.Controller.ItemSlot = string.Empty;
                    }
                }

                return false;
            }
            else if (Command == "Discard")
            {
                // player chose to discard item
                if (this.InventoryItem)
                {
                    // Discard empties the slot only for an inventory item; otherwise the item is
                    // simply not stored.
                    AdventureController.Controller.ItemSlot = string.Empty;
                }

                // With LuckyCoinState exactly 1, loot comes from the potion jar table when the key
                // contains "Potion", and from the scroll table otherwise. In every other state it
                // calls SpawnLoot with 3 and no table.
                if (ViewUseItem.LuckyCoinState == 1)
                {
                    if (Item.Contains("Potion"))
                    {
                        AdventureController.Controller.SpawnLoot(AdventureController.Controller.Player.CurrentCell, 0, "Table:JarContents_Potions");
                    }
                    else
                        AdventureController.Controller.SpawnLoot(AdventureController.Controller.Player.CurrentCell, 0, "Table:JarContents_Scrolls");
                }
                else
                {
                    AdventureController.Controller.SpawnLoot(AdventureController.Controller.Player.CurrentCell, 3, string.Empty);
                }
                this.Manager.SetView("Dungeon");
                return false;
            }
            else if (Command == "Keep")
            {
                // player chose to switch items
                if (!this.InventoryItem)
                {
                    // Keeping a non-inventory item drops whatever the slot held by calling
                    // SpawnLoot with 3, then stores this item's key. For an inventory item, Keep
                    // only closes the dialog.
                    if (AdventureController.Controller.ItemSlot != string.Empty)
                    {
                        AdventureController.Controller.SpawnLoot(AdventureController.Controller.Player.CurrentCell, 3, string.Empty);
                    }
                    AdventureController.Controller.ItemSlot = this.Item;
                }

                this.Manager.SetView("Dungeon");
                return false;
            }



            // Commands other than Use, Discard and Keep return true.
            return true;
        }
    }
}
