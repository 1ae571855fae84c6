/*
 * Builds the screen that offers a reward after a dungeon, chosen by the static Dungeon field. The
 * Woods dungeons offer up to two buildings that unlock locked classes, and Swamp2 and Hills2 offer
 * a single special building. Swamp1, Ice1 and the Christmas event offer fixed items, and any other
 * dungeon offers two random chest items. EnterView rebuilds the panel and the navigation grid on
 * every entry, and Accept or Wait in Update turns the selected control's command into a call to
 * OnCommand. Every pick, and an empty offer, zeroes the dungeon's _MegaAward gamestate and returns
 * to Town.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel
{
    internal class ViewPickReward : View
    {
        private string Text;
        /// <summary>
        /// Class names offered by the Woods branch, indexed by slot, so Choice1 is slot 0.
        /// </summary>
        public string[] Choices = new string[2];
        /// <summary>
        /// Building;Class pairs for the Woods slots, embedded in each slot's PickBuilding command.
        /// </summary>
        public string[] ChoiceBuilding = new string[2];
        /// <summary>
        /// Priority order for Woods rewards: the first two classes in this order that are still
        /// locked are offered.
        /// </summary>
        public string[] AwardOrder = new string[3] { "Archer", "Warrior", "Thief" };
        /// <summary>
        /// Read by EnterView to choose the rewards and by OnCommand to form the Dungeon_MegaAward
        /// gamestate key.
        /// </summary>
        public static string Dungeon;
        public string OldView = "Town";
        private float ReadyFlipTimer = 1;
        private bool bReadyFlip;
        private string Command;

        public ViewPickReward()
        {
        }

        public override void Update()
        {
            if (bReadyFlip)
            {
                // Counts down from ReadyFlipTimer while bReadyFlip is set. At zero the flag
                // clears, so each tile is flipped once, and only if it is not already flipped.
                ReadyFlipTimer -= Time.deltaTime;
                if (ReadyFlipTimer <= 0)
                {
                    bReadyFlip = false;

                    if (!(this["PickOld"] as BuyItemTileControl).Flipped)
                        (this["PickOld"] as BuyItemTileControl).Flip();
                    if (!(this["PickNew"] as BuyItemTileControl).Flipped)
                        (this["PickNew"] as BuyItemTileControl).Flip();
                }
            }

            if (InputManager.GetInputDown("Accept") || InputManager.GetInputDown("Wait"))
            {
                // Accept or Wait does nothing while no control is selected.
                if (CurrentlySelected == null)
                    return;

                // A control with an InfoCommand handles that command itself. Otherwise this view
                // handles the control's SelectedCommand. The prefixes are stripped in order, so
                // Command-PickItem:X arrives as PickItem:X.
                if (CurrentlySelected.InfoCommand != null)
                    CurrentlySelected.OnCommand(CurrentlySelected.InfoCommand.Replace("TapCommand{nopunch}-", string.Empty).Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
                else
                    OnCommand(CurrentlySelected.SelectedCommand.Replace("TapCommand{nopunch}-", string.Empty).Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
            }
        }

        public string RollRandomItem()
        {
            try
            {
                string ChestID = "ChestContents_Mega";
                // Later unlocks override earlier ones, so with both Vampire and Wizard unlocked
                // the Mega3 table is used.
                if (ClassManager.IsClassUnlocked("Vampire"))
                    ChestID = "ChestContents_Mega2";
                if (ClassManager.IsClassUnlocked("Wizard"))
                    ChestID = "ChestContents_Mega3";
                // Only the first generated entry is used. Any exception, such as an empty result,
                // yields null, which the caller skips.
                return EncounterManager.Generate(ChestID)[0];
            }
            catch
            {
                return null;
            }
        }

        public override void EnterView()
        {
            // The panel is cleared and rebuilt on every entry, so controls from an earlier reward
            // never carry over.
            Panel.Clear();
            string BackgroundImage = "TownUIAtlas1,BackDark";
            if (Dungeon == "Special:Christmas")
            {
                BackgroundImage = "BaseAtlas1,Blank";
            }
            AddControl("Background", new ViewBackground(BackgroundImage, 0, 1.0f));
            AddControl("Title", new ViewLabel("Choose one.", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, -40, -5)));

            // One-based number of the next slot to fill. Choice names use it directly and the
            // arrays use AddedCount - 1.
            int AddedCount = 1;

            // Store Auto-select
            List<string> Grid = new List<string>();

            // Row 0 of the navigation grid, one name per slot. It stays null in the building
            // branches.
            string[] AutoSelect = new string[2] { null, null };

            // Row 1 entries. When this stays null, as in the building branches, the plain Grid
            // names are used instead.
            string[] AutoSelectRight = null;

            float ScaleFactor = 1;
            if (Rules.IsSmallFormFactor())
            {
                // Item cards are drawn 1.4 times larger on small screens.
                ScaleFactor = 1.4f;
            }

            if (Dungeon == "Woods1" || Dungeon == "Woods2" || Dungeon == "Woods3")
            {
                for (int i = 0; i < AwardOrder.Length; i++)
                {
                    // Classes already unlocked are skipped, so rewards the player already has drop
                    // out of the offer.
                    if (!ClassManager.IsClassUnlocked(AwardOrder[i]))
                    {
                        // These defaults are replaced by the branch matching AwardOrder[i]. Tag
                        // and Tag3 become the left and right card captions.
                        string Tag = "COTTAGE";
                        string Tag3 = "WARRIOR";
                        string Image = "BaseAtlas1,Blank";
                        string Image2 = "BaseAtlas1,icon_warrior";
                        string Text = "Build Cottage";
                        if (AwardOrder[i] == "Warrior")
                        {
                            Tag = "FORGE";
                            Tag3 = "WARRIOR";
                            Text = "Build Forge";
                            Image = "TownBaseAtlas1,forge";
                            Image2 = "BaseAtlas1,icon_warrior";
                            ChoiceBuilding[AddedCount - 1] = "Forge;Warrior";
                        }
                        if (AwardOrder[i] == "Archer")
                        {
                            Tag = "WOODMILL";
                            Tag3 = "ARCHER";
                            Text = "Build Woodmill";
                            Image = "TownBaseAtlas1,woodworker";
                            Image2 = "BaseAtlas1,icon_archer";
                            ChoiceBuilding[AddedCount - 1] = "Woodmill;Archer";
                        }
                        if (AwardOrder[i] == "Thief")
                        {
                            Tag = "INN";
                            Tag3 = "THIEF";
                            Text = "Build Inn";
                            Image = "TownBaseAtlas1,inn";
                            Image2 = "BaseAtlas1,icon_thief";
                            ChoiceBuilding[AddedCount - 1] = "Inn;Thief";
                        }

                        // Slots sit at x -260 and +260, 520 apart. The command carries the pair,
                        // for example Command-PickBuilding:Woodmill;Archer.
                        AddControl("Choice" + AddedCount, new RewardUnlockControl(Image, Tag, Image2, Tag3, ViewControlAnchor.MidCenter, new Vector3(-(260) + 520 * (AddedCount - 1), 0, -10), Text, "Command-PickBuilding:" + ChoiceBuilding[AddedCount - 1]));
                        Grid.Add("Choice" + AddedCount);

                        Choices[AddedCount - 1] = AwardOrder[i];
                        AddedCount++;
                    }

                    // At most two slots: the loop stops once AddedCount reaches 3.
                    if (AddedCount >= 3)
                        break;
                }

                // Example: with Archer unlocked and Warrior and Thief locked, Choice1 is Forge at
                // -260 and Choice2 is Inn at +260. With only Thief locked, AddedCount ends at 2
                // and the single card is moved to the centre.
                if (AddedCount == 2) // Center if only 1
                {
                    this["Choice1"].Offset = new Vector3(0, 0, -10);
                }
            }
            else if (Dungeon == "Swamp1")
            {
                (this["Title"] as ViewLabel).Text = "Choose one.";
                AddControl("Choice1", new ItemCardControl("Accessory_RumakkosUrn", ViewControlAnchor.MidCenter, new Vector3(-220, 0, -10), "Choose", "Command-PickItem:Accessory_RumakkosUrn", string.Empty, ScaleFactor));
                AddControl("Choice2", new ItemCardControl("Accessory_RumakkosJewel", ViewControlAnchor.MidCenter, new Vector3(220, 0, -10), "Choose", "Command-PickItem:Accessory_RumakkosJewel", string.Empty, ScaleFactor));
                Grid.Add("Choice1");
                Grid.Add("Choice2");
                // Row 1 points at each card's BuyButton rather than at the card itself.
                AutoSelectRight = new string[2] { "Choice1,BuyButton", "Choice2,BuyButton" };
                AutoSelect[0] = "Choice1";
                AutoSelect[1] = "Choice2";
            }
            else if (Dungeon == "Swamp2")
            {
                string Image = "TownBaseAtlas1,vampire_castle";
                string Image2 = "BaseAtlas1,icon_vampire";
                // A single centred card with a wider 360 button. Its PickSpecial:Wisp command
                // unlocks Vampire in OnCommand.
                AddControl("Choice" + AddedCount, new RewardUnlockControl(Image, "MANSION", Image2, "VAMPIRE", ViewControlAnchor.MidCenter, new Vector3(0, 0, -10), "Build Haunted Mansion", "Command-PickSpecial:Wisp", 360));
                Grid.Add("Choice1");
            }
            else if (Dungeon == "Hills2")
            {
                string Image = "TownBaseAtlas1,wizard_tower";
                string Image2 = "BaseAtlas1,icon_wizard";
                // Uses the default button width. PickSpecial:Tome unlocks Wizard in OnCommand.
                AddControl("Choice" + AddedCount, new RewardUnlockControl(Image, "TOWER", Image2, "WIZARD", ViewControlAnchor.MidCenter, new Vector3(0, 0, -10), "Build Wizard Tower", "Command-PickSpecial:Tome"));
                Grid.Add("Choice1");
            }
            else if (Dungeon == "Ice1")
            {
                (this["Title"] as ViewLabel).Text = "Collect your reward.";
                (this["Background"] as ViewBackground).Image = "TownUIAtlas1,BackBlack";
                // The background is switched to black and faded in from 0 over 0.75 seconds.
                LeanTween.alphafrom(this["Background"].Elements["ButtonFace"], 0, 0.75f);
                AddControl("Choice1", new ItemCardControl("Accessory_JewelOfCivilization", ViewControlAnchor.MidCenter, new Vector3(0, 0, -10), "Choose", "Command-PickItem:Accessory_JewelOfCivilization", string.Empty, ScaleFactor));
                Grid.Add("Choice1");
                AutoSelectRight = new string[2] { "Choice1,BuyButton", null };
                AutoSelect[0] = "Choice1";
            }
            else if (Dungeon == "Special:Christmas")
            {
                (this["Title"] as ViewLabel).Text = "Collect your reward.";
                (this["Background"] as ViewBackground).Image = "BaseAtlas1,Blank";
                LeanTween.alphafrom(this["Background"].Elements["ButtonFace"], 0, 0.75f);
                AddControl("Choice1", new ItemCardControl("Accessory_TutuvusCostume", ViewControlAnchor.MidCenter, new Vector3(0, 0, -10), "Choose", "Command-PickItem:Accessory_TutuvusCostume", string.Empty, ScaleFactor));
                Grid.Add("Choice1");
                AutoSelect[0] = "Choice1";
                AutoSelectRight = new string[2] { "Choice1,BuyButton", null };
            }
            else
            {
                (this["Title"] as ViewLabel).Text = "Choose one.";
                // Rolls up to 1000 times for two different items the player does not own. Every
                // roll uses up a try whether or not it succeeds, so the offer can end with one
                // item or none.
                int Try = 1000;
                List<string> Generated = new List<string>();
                AddedCount = 1;
                AutoSelectRight = new string[2] { null, null };
                while (Try > 0 && Generated.Count < 2)
                {
                    Try--;
                    string ItemGenerated = RollRandomItem();
                    if (ItemGenerated == null)
                        continue;
                    if (Rules.HasItem(ItemGenerated))
                        continue;
                    // Rejects a second roll equal to the first, so the two cards always differ.
                    if (AddedCount == 2 && Generated[0] == ItemGenerated)
                        continue;
                    try
                    {
                        // Cards sit at x -220 and +220. AddedCount advances only after the card is
                        // created, so a failing item leaves its slot free for the next roll.
                        AddControl("Choice" + AddedCount, new ItemCardControl(ItemGenerated, ViewControlAnchor.MidCenter, new Vector3(-220 + 440 * (AddedCount - 1), 0, -10), "Choose", "Command-PickItem:" + ItemGenerated, string.Empty, ScaleFactor));
                        Generated.Add(ItemGenerated);
                        Grid.Add("Choice" + AddedCount);
                        AutoSelect[AddedCount - 1] = "Choice" + AddedCount;
                        AutoSelectRight[AddedCount - 1] = "Choice" + AddedCount + ",BuyButton";
                        AddedCount++;
                    }
                    catch (System.Exception)
                    {
                        Debug.Log("Bad item: " + ItemGenerated);
                    }
                }
            }

            // Nothing left to offer: no reward this time.
            if (Grid.Count == 0)
            {
                // With nothing to offer, the award is cleared and the player goes straight back to
                // Town.
                Panel.Clear();
                Rules.SetGamestateInt(Dungeon + "_MegaAward", 0);
                Manager.SetView("Town");
                return;
            }

            // Two rows with one column per slot. Example with two random items: row 0 is Choice1
            // and Choice2, and row 1 is Choice1,BuyButton and Choice2,BuyButton.
            string[,] RealGrid = new string[2, Grid.Count];
            for (int i = 0; i < Grid.Count; i++)
            {
                // Grid.Count is at most 2 in every branch, which keeps i inside the two-element
                // AutoSelect arrays.
                RealGrid[0, i] = AutoSelect[i]; // Left
                if (AutoSelectRight != null)
                {
                    RealGrid[1, i] = AutoSelectRight[i];
                }
                else
                {
                    RealGrid[1, i] = Grid[i];
                }
            }

            SetNavGrid(RealGrid);
            // The first entry of row 1 is selected by default.
            SelectDefault(RealGrid[1, 0]);
            InternalLayout();
        }

        public override void CreateControls()
        {
        }

        /// <summary>
        /// Each block tests with Contains, and the method returns false after handling any of them.
        /// </summary>
        public override bool OnCommand(string Command)
        {
            if (Command.Contains("PickBuilding:"))
            {
                // Example: PickBuilding:Forge;Warrior gives BuildID Forge;Warrior, class Warrior
                // and building Forge.
                string BuildID = Command.Split(':')[1];
                string UnlockClassID = BuildID.Split(';')[1];
                string BuildingToBuild = BuildID.Split(';')[0];
                // The class is unlocked before the building work, so a failure in the try block
                // below still leaves it unlocked and the award still cleared.
                ClassManager.UnlockClass(UnlockClassID);
                MetricsManager.LogEvent("DungeonRewardChoice:Selected:" + BuildID);
                SoundManager.PlaySound("Hammering");

                try
                {
                    // The plot actor is named Build plus the building, for example BuildForge. Its
                    // cell and PlotSlot blueprint are read before the actor is destroyed, and then
                    // that blueprint is built on the same cell.
                    Actor Building = TownController.Instance.FindBuilding("Build" + BuildingToBuild);
                    Building.CenterCamera();
                    Parts.PlotSlot Plot = Building.GetPart<Parts.PlotSlot>();
                    int BuildX = Building.CurrentCell.x;
                    int BuildY = Building.CurrentCell.y;
                    string Bp = Plot.Building;
                    Building.Destroy();
                    string NewBuildingID = TownController.Instance.BuildBuilding(Bp, BuildX, BuildY, false, true);
                    // The construction end is set to the current time, and the construction is
                    // then finished at once.
                    Rules.SetBuildingConstructionEnd(NewBuildingID, DateTime.Now + new TimeSpan());
                    Rules.FinishBuildingConstruction(NewBuildingID, true);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Error building: " + e.ToString());
                }
                // Don't set new dungeon
                Rules.SetGamestateInt(Dungeon + "_MegaAward", 0);
                Manager.SetView("Town");
                Panel.Clear();
            }
            if (Command.Contains("PickItem:"))
            {
                // The item ID is the text after the first colon.
                string Item = Command.Split(':')[1];
                MetricsManager.LogEvent("DungeonRewardChoice:Selected:" + Item);
                SoundManager.PlaySound("Clang1");
                Rules.AddItem(Item);
                Rules.UnlockItem(Item);

                // Don't set new dungeon
                Rules.SetGamestateInt(Dungeon + "_MegaAward", 0);
                Manager.SetView("Town");
                // The event reward shows no dialog. Otherwise the text uses the blueprint's
                // CollectArticle tag, defaulting to a, and its DisplayName, defaulting to the ID,
                // giving for example You collected a X.
                if (Dungeon != "Special:Christmas")
                    ViewManager.Manager.ShowDialog("You collected" + ActorFactory.Factory.Blueprints[Item].GetTag("CollectArticle", " a ") + ActorFactory.Factory.Blueprints[Item].GetTag("DisplayName", Item) + ".", "New Item!");

                Panel.Clear();
            }
            // Same rebuild as PickBuilding but for the fixed Mansion plot, passing false as
            // BuildBuilding's last argument instead of true.
            if (Command.Contains("PickSpecial:Wisp"))
            {
                ClassManager.UnlockClass("Vampire");
                string BuildingToBuild = "Mansion";
                MetricsManager.LogEvent("DungeonRewardChoice:Selected:" + BuildingToBuild);
                SoundManager.PlaySound("Hammering");

                try
                {
                    Actor Building = TownController.Instance.FindBuilding("Build" + BuildingToBuild);
                    Building.CenterCamera();
                    Parts.PlotSlot Plot = Building.GetPart<Parts.PlotSlot>();
                    int BuildX = Building.CurrentCell.x;
                    int BuildY = Building.CurrentCell.y;
                    string Bp = Plot.Building;
                    Building.Destroy();
                    string NewBuildingID = TownController.Instance.BuildBuilding(Bp, BuildX, BuildY, false, false);
                    Rules.SetBuildingConstructionEnd(NewBuildingID, DateTime.Now + new TimeSpan());
                    Rules.FinishBuildingConstruction(NewBuildingID, true);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Error building manison: " + e.ToString());
                }
                // Don't set new dungeon
                Rules.SetGamestateInt(Dungeon + "_MegaAward", 0);
                Manager.SetView("Town");
                Panel.Clear();
            }
            // Same as the mansion case, for the Tower plot and the Wizard class.
            if (Command.Contains("PickSpecial:Tome"))
            {
                ClassManager.UnlockClass("Wizard");
                string BuildingToBuild = "Tower";
                MetricsManager.LogEvent("DungeonRewardChoice:Selected:" + BuildingToBuild);
                SoundManager.PlaySound("Hammering");
                try
                {
                    Actor Building = TownController.Instance.FindBuilding("Build" + BuildingToBuild);
                    Building.CenterCamera();
                    Parts.PlotSlot Plot = Building.GetPart<Parts.PlotSlot>();
                    int BuildX = Building.CurrentCell.x;
                    int BuildY = Building.CurrentCell.y;
                    string Bp = Plot.Building;
                    Building.Destroy();
                    string NewBuildingID = TownController.Instance.BuildBuilding(Bp, BuildX, BuildY, false, false);
                    Rules.SetBuildingConstructionEnd(NewBuildingID, DateTime.Now + new TimeSpan());
                    Rules.FinishBuildingConstruction(NewBuildingID, true);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Error building tower: " + e.ToString());
                }
                // Don't set new dungeon
                Rules.SetGamestateInt(Dungeon + "_MegaAward", 0);
                Manager.SetView("Town");
                Panel.Clear();
            }
            return false;
        }
    }
}
