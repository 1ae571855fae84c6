/*
 * A debug screen of twelve buttons that change saved game state directly. They grant or zero
 * resources, add items, unlock classes, abilities and dungeons, mark easy dungeons won, and
 * rebuild every plot at once. Others clear the inventory or dungeon abilities, advance a resource
 * node, toggle the debug console and return to Town. CreateControls lays out the buttons, and
 * OnCommand matches each button's command text after Command- exactly.
 */
using QualeVel.Parts;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel
{
    internal class ViewTownDebug : View
    {
        public Actor Building;

        public ViewTownDebug()
        {
        }

        public override void CreateControls()
        {
            // Buttons are 300 by 100, in three columns at x -350, 0 and 350, with rows from y -140
            // to 280, 140 apart. Control names do not always match their labels; the command
            // string decides the action.
            AddControl("Background", new ViewBackground("TownUIAtlas1,BackDark", 0, 1.0f));
            AddControl("Flee", new ViewGenericButton("Add Resources", 300, 100, ViewControlAnchor.MidCenter, new Vector3(0, 0, 0), "Command-Add Resources"));
            AddControl("Back", new ViewGenericButton("Return to Game", 300, 100, ViewControlAnchor.MidCenter, new Vector3(0, -140, 0), "Command-Back"));
            AddControl("Regenerate Level", new ViewGenericButton("Zero Resources", 300, 100, ViewControlAnchor.MidCenter, new Vector3(0, 140, 0), "Command-Zero Resources"));
            AddControl("Console", new ViewGenericButton("Debug", 300, 100, ViewControlAnchor.MidCenter, new Vector3(0, 280, 0), "Command-Debug"));
            AddControl("Class Unlock", new ViewGenericButton("Class Unlock", 300, 100, ViewControlAnchor.MidCenter, new Vector3(-350, 0, 0), "Command-Class Unlock"));
            AddControl("Dungeon Unlock", new ViewGenericButton("Dungeon Unlock", 300, 100, ViewControlAnchor.MidCenter, new Vector3(-350, 280, 0), "Command-Dungeon Unlock"));
            AddControl("Add Items", new ViewGenericButton("Add Items", 300, 100, ViewControlAnchor.MidCenter, new Vector3(-350, 140, 0), "Command-Add Items"));
            AddControl("Advance Node", new ViewGenericButton("Advance Node", 300, 100, ViewControlAnchor.MidCenter, new Vector3(-350, -140, 0), "Command-Advance Node"));
            AddControl("Build All", new ViewGenericButton("Build All", 300, 100, ViewControlAnchor.MidCenter, new Vector3(350, -140, 0), "Command-BuildAll"));
            AddControl("Item Reset", new ViewGenericButton("Item Reset", 300, 100, ViewControlAnchor.MidCenter, new Vector3(350, 280, 0), "Command-ItemReset"));
            AddControl("Skill Reset", new ViewGenericButton("Skill Reset", 300, 100, ViewControlAnchor.MidCenter, new Vector3(350, 0, 0), "Command-UnlockReset"));
            AddControl("Win All Normal", new ViewGenericButton("Win All Normal", 300, 100, ViewControlAnchor.MidCenter, new Vector3(350, 140, 0), "Command-WinAllNormal"));
        }

        public override bool OnCommand(string Command)
        {
            // Exact string comparisons. Some branches return true at once, while the others fall
            // through to the later checks and end at return false.
            if (Command == "BuildAll")
            {
                // Plots are gathered into a list first, so the loop that destroys and builds does
                // not enumerate BuildingsByID itself.
                List<Actor> DisplayBuildings = new List<Actor>();
                foreach (Actor A in TownController.Instance.Map.BuildingsByID.Values)
                {
                    if (A.HasPart("PlotSlot"))
                        DisplayBuildings.Add(A);
                }
                foreach (Actor A in DisplayBuildings)
                {
                    // Same rebuild as the reward view: read the plot's blueprint and cell, destroy
                    // the plot, then build on that cell and finish construction at once.
                    PlotSlot Plot = A.GetPart<PlotSlot>();
                    int BuildX = A.CurrentCell.x;
                    int BuildY = A.CurrentCell.y;
                    string Bp = Plot.Building;
                    A.Destroy();
                    string NewBuildingID = TownController.Instance.BuildBuilding(Bp, BuildX, BuildY, false, false);
                    Rules.SetBuildingConstructionEnd(NewBuildingID, System.DateTime.Now + new System.TimeSpan());
                    Rules.FinishBuildingConstruction(NewBuildingID, true);
                }
            }
            if (Command == "ItemReset")
            {
                // The inventory string is emptied and the preferences are flushed so the change is
                // written out.
                Rules.SetGamestateString("ItemInventory", string.Empty);
                Rules.FlushPrefs();
            }
            if (Command == "UnlockReset")
            {
                // Only abilities tied to a dungeon are unset; abilities with an empty Dungeon stay
                // as they are.
                foreach (AbilityInfo A in ClassManager.AbilityByID.Values)
                {
                    if (!string.IsNullOrEmpty(A.Dungeon))
                        ClassManager.UnsetAbility(A.ID);
                }
            }
            if (Command == "WinAllNormal")
            {
                Rules.SetGamestateInt("Ick1", 1);
                Rules.SetGamestateInt("Goat1", 1);
                // Set all
                foreach (string A in ClassManager.Class.Keys)
                {
                    Rules.SetWonDungeon("Woods1_Easy", A, false);
                    Rules.SetWonDungeon("Woods2_Easy", A, false);
                    Rules.SetWonDungeon("Woods3_Easy", A, false);
                    Rules.SetWonDungeon("Swamp1_Easy", A, false);
                    Rules.SetWonDungeon("Swamp2_Easy", A, false);
                    Rules.SetWonDungeon("Swamp3_Easy", A, false);
                    Rules.SetWonDungeon("Hills1_Easy", A, false);
                    Rules.SetWonDungeon("Hills2_Easy", A, false);
                    Rules.SetWonDungeon("Hills3_Easy", A, false);
                }
                TownController.Instance.NextTutorialStage(9999);
                ViewManager.Manager.ShowDialog("Won everything on easy!", "Debug Command");
                return true;
            }
            if (Command == "Dungeon Unlock")
            {
                Rules.SetGamestateInt("Ick1", 1);
                Rules.SetGamestateInt("Goat1", 1);
                // Same as WinAllNormal, but only for the Farmer class.
                Rules.SetWonDungeon("Woods1_Easy", "Farmer", false);
                Rules.SetWonDungeon("Woods2_Easy", "Farmer", false);
                Rules.SetWonDungeon("Woods3_Easy", "Farmer", false);
                Rules.SetWonDungeon("Swamp1_Easy", "Farmer", false);
                Rules.SetWonDungeon("Swamp2_Easy", "Farmer", false);
                Rules.SetWonDungeon("Swamp3_Easy", "Farmer", false);
                Rules.SetWonDungeon("Hills1_Easy", "Farmer", false);
                Rules.SetWonDungeon("Hills2_Easy", "Farmer", false);
                Rules.SetWonDungeon("Hills3_Easy", "Farmer", false);
                TownController.Instance.NextTutorialStage(9999);
                ViewManager.Manager.ShowDialog("Unlocked dungeons!", "Debug Command");
                return true;
            }
            if (Command == "Debug")
            {
                DebugConsole.IsOpen = !DebugConsole.IsOpen;
                return true;
            }
            if (Command == "Zero Resources")
            {
                // Sets each resource listed in Rules.Resources to 0.
                foreach (string A in Rules.Resources)
                {
                    Rules.SetResource(A, 0);
                }
                ViewManager.Manager.ShowDialog("Resources Zeroed!", "Debug Command");
                return true;
            }
            if (Command == "Advance Node")
            {
                Rules.AdvanceSoonestNode();
                // The report gives the node count, then one line per node from its ToString.
                string Reports = "Soonest Resource Node Advanced!\nTotal Nodes:" + Rules.GetResourceNodes().Count;
                foreach (Rules.ResourceNodeEntry A in Rules.GetResourceNodes())
                {
                    Reports += "\n" + A.ToString();
                }
                ViewManager.Manager.ShowDialog(Reports, "Debug Command");
            }
            if (Command == "Add Items")
            {
                // Adds one fixed item plus every entry of the nine armor, weapon and accessory
                // loot tables.
                Rules.AddItem("Accessory_Useless");
                foreach (string A in AdventureController.ArmorLootTable1)
                {
                    Rules.AddItem(A);
                }
                foreach (string A in AdventureController.ArmorLootTable2)
                {
                    Rules.AddItem(A);
                }
                foreach (string A in AdventureController.ArmorLootTable3)
                {
                    Rules.AddItem(A);
                }
                foreach (string A in AdventureController.WeaponLootTable1)
                {
                    Rules.AddItem(A);
                }
                foreach (string A in AdventureController.WeaponLootTable2)
                {
                    Rules.AddItem(A);
                }
                foreach (string A in AdventureController.WeaponLootTable3)
                {
                    Rules.AddItem(A);
                }
                foreach (string A in AdventureController.AccessoryLootTable1)
                {
                    Rules.AddItem(A);
                }
                foreach (string A in AdventureController.AccessoryLootTable2)
                {
                    Rules.AddItem(A);
                }
                foreach (string A in AdventureController.AccessoryLootTable3)
                {
                    Rules.AddItem(A);
                }
                ViewManager.Manager.ShowDialog("Added a bunch of items!", "Debug Command");
            }
            if (Command == "Class Unlock")
            {
                foreach (string A in ClassManager.Class.Keys)
                {
                    // Each class gets its U_Class_ flag, and only its root abilities, those with
                    // an empty Parent, are switched on; child abilities are not touched.
                    Rules.SetGamestateInt("U_Class_" + ClassManager.Class[A].ID, 1);

                    foreach (string B in ClassManager.Class[A].Abilities.Keys)
                    {
                        if (string.IsNullOrEmpty(ClassManager.Class[A].Abilities[B].Parent))
                        {
                            Rules.SetGamestateInt(ClassManager.Class[A].Abilities[B].ID, 1);
                        }
                    }
                }
                ViewManager.Manager.ShowDialog("All Classes and Powers unlocked!", "Debug Command");
            }
            if (Command == "Add Resources")
            {
                // Fixed grants of 100000 Gold and 10000 Jewel.
                Rules.AddResource("Gold", 100000);
                Rules.AddResource("Jewel", 10000);
                ViewManager.Manager.ShowDialog("Added a bunch of resource!", "Debug Command");
                return true;
            }
            if (Command == "Back")
            {
                Manager.SetView("Town");
                return true;
            }
            if (Command == "Quit")
            {
                SteamManager.Quit();

                return true;
            }
            return false;
        }
    }
}
