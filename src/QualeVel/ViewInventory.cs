/*
 * Shows the player's equipped weapon, armor and accessory as item cards in a row, with a Back
 * button that returns to the dungeon view. EnterView builds the cards from PickEquipmentView's
 * three slot strings. AfterEnterView then builds a navigation grid that matches exactly those
 * cards. Update routes Accept or Wait presses either to the selected card or to this view's
 * OnCommand.
 */
using UnityEngine;
using System;
using System.Linq;

namespace QualeVel
{
    class ViewInventory : View
    {
        string Text;
        string Command;

        public string OldView = "Town";

        public ViewInventory()
        {
        }

        public override void EnterView()
        {
            Panel.Clear();

            // On small form factors the cards sit 150 units higher, are scaled 1.4 and are spaced
            // 340 units apart (220 + 120) instead of 220.
            int _YOffset = 0;

            if (Rules.IsSmallFormFactor())
            {
                _YOffset = 150;
            }

            float _Scale = 1f;
            float _XOffset = 220f;
            if (Rules.IsSmallFormFactor())
            {
                _Scale = 1.4f;
                _XOffset += 120f;
            }

            // An empty slot gets no card, which leaves a gap in the left-centre-right row rather
            // than shifting the other cards.
            if (!string.IsNullOrEmpty(PickEquipmentView.Weapon))
            {
                AddControl("Weapon", new ItemCardControl(PickEquipmentView.Weapon, ViewControlAnchor.MidCenter, new Vector3(-_XOffset, _YOffset, 0), "Weapon", "", "_flip", _Scale));
            }

            if (!string.IsNullOrEmpty(PickEquipmentView.Armor))
            {
                AddControl("Armor", new ItemCardControl(PickEquipmentView.Armor, ViewControlAnchor.MidCenter, new Vector3(0, _YOffset, 0), "Armor", "", "_flip", _Scale));
            }

            if (!string.IsNullOrEmpty(PickEquipmentView.Accessory))
            {
                AddControl("Accessory", new ItemCardControl(PickEquipmentView.Accessory, ViewControlAnchor.MidCenter, new Vector3(_XOffset, _YOffset, 0), "Accessory", "", "_flip", _Scale));
            }

            AddControl("Back", new ViewGenericButton("Back", 400, 125, ViewControlAnchor.BotCenter, new Vector3(0, 24, 0), "Command-Back", "", true));

            InternalLayout();
        }

        public override void AfterEnterView()
        {
            string _UseOld = null;
            string _UseNew = null;
            string _UseLoot = null;
            if (!string.IsNullOrEmpty(PickEquipmentView.Weapon))
                _UseOld = "Weapon";
            if (!string.IsNullOrEmpty(PickEquipmentView.Armor))
                _UseNew = "Armor";
            if (!string.IsNullOrEmpty(PickEquipmentView.Accessory))
                _UseLoot = "Accessory";

            // The top row holds the cards, with null where a slot is empty so navigation skips it.
            // The bottom row has Back only in its middle column.
            SetNavGrid(new string[,] { { _UseOld, _UseNew, _UseLoot }, { null, "Back", null } });

            SelectDefault("Back");
        }

        public override bool OnUINavigate(string Dir)
        {
            // Moving South from the card row jumps straight to Back whichever column is selected,
            // because the outer cells of the bottom row are null.
            if (Dir == "South" && GridX == 0)
            {
                Select("Back");
                return true;
            }

            return base.OnUINavigate(Dir);
        }

        public override void CreateControls()
        {
        }

        public override void Update()
        {
                        
            if (InputManager.GetInputDown("Accept") || InputManager.GetInputDown("Wait"))
            {
                if (CurrentlySelected == null) return;
                if (CurrentlySelected.SelectedCommand == null) return;
                // Commands containing Flip go to the selected control itself. All other commands
                // are handled by this view once the Command- prefixes are stripped, so
                // Command-Back becomes Back.
                if (CurrentlySelected.SelectedCommand.Contains("Flip"))
                {
                    CurrentlySelected.OnCommand(CurrentlySelected.SelectedCommand.Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
                }
                else
                {
                    OnCommand(CurrentlySelected.SelectedCommand.Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
                }
            }
        }

        public override bool AnyKeyDown()
        {
            // Escape is turned into a Back command through the manager rather than handled here
            // directly.
            if (InputManager.GetKeyDown(KeyCode.Escape))
            {
                Manager.FireCommand("Back");
                return true;
            }
            return false;
        }

        public override bool OnCommand(string Command)
        {
            // Back always goes to the Dungeon view, not to OldView, and clears the panel after
            // switching.
            if (Command == "Back")
            {

                Manager.SetView("Dungeon");
                Panel.Clear();
                return false;
            }

            return false;
        }
    }
}
