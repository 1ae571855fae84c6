/*
 * Offers the choice between keeping the currently equipped item and equipping a newly found one,
 * shown as two item cards. Setting NewItem looks up its blueprint and, from its WeaponPart,
 * ArmorPart or AccessoryPart tag, loads OldItem from the matching PickEquipmentView slot, so
 * NewItem must be set before the view is entered. EnterView lays out the cards, and Update flips
 * them face up after a one-second delay and routes Accept or Wait presses. OnCommand equips the
 * new item or keeps the old one, or, with a lucky coin, rerolls by spawning a chest.
 */
using UnityEngine;
using System;

namespace QualeVel
{
    class ViewPickGear : View
    {
        string Text;

        public string OldView = "Town";
        public ActorBlueprint OldItemBlueprint;
        string _OldItem;
        public string OldItem
        {
            get
            {
                return _OldItem;
            }
            set
            {
                // Names with no blueprint leave OldItemBlueprint null and store Accessory_Useless.
                // AfterEnterView treats the null blueprint as meaning there is nothing to keep.
                if (ActorFactory.Factory.Blueprints.ContainsKey(value))
                {
                    OldItemBlueprint = ActorFactory.Factory.Blueprints[value];
                    _OldItem = value;
                }
                else 
                {
                    OldItemBlueprint = null;
                    _OldItem = "Accessory_Useless";
                }
                Debug.Log("setting old item " + value);
            }
        }

        public ActorBlueprint NewItemBlueprint;
        string _NewItem;
        public string NewItem
            {
                get
                {
                    return _NewItem;
                }
                set
                {

                    NewItemBlueprint = ActorFactory.Factory.Blueprints[value];
             
                        _NewItem = value;
                    
                    // The tags are checked in order and each match overwrites OldItem, so an item
                    // with several of these tags is compared against the last matching slot.
                    if (NewItemBlueprint.HasTag("WeaponPart"))
                    {
                        OldItem = PickEquipmentView.Weapon;
                    }

                    if (NewItemBlueprint.HasTag("ArmorPart"))
                    {
                        OldItem = PickEquipmentView.Armor;
                    }

                    if (NewItemBlueprint.HasTag("AccessoryPart"))
                    {
                        OldItem = PickEquipmentView.Accessory;
                    }
                }
            }

        /// <summary>
        /// A countdown started by EnterView. Once it runs out, Update flips any card that is still
        /// face down.
        /// </summary>
        bool bReadyFlip = false;
        float ReadyFlipTimer = 1f;

        /// <summary>
        /// Counts entries to this view, while the player has the AccessorymodLuckyCoin part, since
        /// the last UseNew or kept item. Only the value 1 turns the keep option into a reroll.
        /// </summary>
        int LuckyCoinState = 0;

        string Command;

        public ViewPickGear() : base()
        {
        }

        public override void Update()
        {
            if (bReadyFlip)
            {
                ReadyFlipTimer -= Time.deltaTime;
                if (ReadyFlipTimer <= 0f)
                {
                    bReadyFlip = false;
                    if (!((ItemCardControl)this["PickOld"]).Flipped)
                    {
                        ((ItemCardControl)this["PickOld"]).Flip();
                    }
                    if (!((ItemCardControl)this["PickNew"]).Flipped)
                    {
                        ((ItemCardControl)this["PickNew"]).Flip();
                    }
                }
            }

            if (InputManager.GetInputDown("Accept") || InputManager.GetInputDown("Wait"))
            {
                if (CurrentlySelected == null ) return;
                // A control's InfoCommand takes priority and is handled by the control itself.
                // Otherwise the SelectedCommand goes to this view. TapCommand{nopunch}- is
                // stripped before Command{nopunch}-, which would otherwise leave a stray Tap in
                // front.
                if (CurrentlySelected.InfoCommand != null)
                {
                    if (CurrentlySelected.InfoCommand == null) return;
                    CurrentlySelected.OnCommand(CurrentlySelected.InfoCommand.Replace("TapCommand{nopunch}-", string.Empty).Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
                }
                else
                {
                	if (CurrentlySelected == null ) return;
                	if (CurrentlySelected.SelectedCommand == null) return;
                    OnCommand(CurrentlySelected.SelectedCommand.Replace("TapCommand{nopunch}-", string.Empty).Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
                }
            }
        }

        public override void EnterView()
        {
            bReadyFlip = true;
            ReadyFlipTimer = 1f;
            Panel.Clear();
            
            
            AddControl("ViewBackground", new ViewBackground("TownUIAtlas1,BackDark", 0f, 1f));

                string _Keep = "Keep Old";

                // For example, with the coin, the first entry makes the state 1 and offers Reroll.
                // A reroll keeps the state, so the next entry makes it 2 and shows Keep Old again.
                if (AdventureController.Controller.Player.HasPart("AccessorymodLuckyCoin"))
                {
                    LuckyCoinState++;
                }

                if (LuckyCoinState == 1)
                {               
                	_Keep = "Reroll";
                }
                else
                {
                	_Keep = "Keep Old";
                }

                float _Scale = 1f;

                if (Rules.IsSmallFormFactor())
                {
                    _Scale = 1.5f;
                }

                float _YOffset = 0;
                if (Rules.IsSmallFormFactor())
                {
                    _YOffset = 100;
                }

                // The old and new cards sit 190 units either side of centre, with tap commands
                // UseOld and UseNew.
                AddControl("PickOld", new ItemCardControl(OldItem, ViewControlAnchor.MidCenter, new Vector3(-190, _YOffset, 0), _Keep, "TapCommand{nopunch}-UseOld", "", _Scale));
                AddControl("PickNew", new ItemCardControl(NewItem, ViewControlAnchor.MidCenter, new Vector3(190, _YOffset, 0), "Use New", "TapCommand{nopunch}-UseNew", "", _Scale));

                InternalLayout();

            MetricsManager.LogEvent("EquipmentChoice:Old:" + OldItem);
            MetricsManager.LogEvent("EquipmentChoice:New:" + NewItem);
        }

        public override void AfterEnterView()
        {
            // With no blueprint for the old item there is nothing to keep, so the new item is
            // equipped at once and the Inventory view is shown.
            if (OldItemBlueprint == null)
            {
                OnCommand("UseNew");
                ViewManager.Manager.SetView("Inventory");
            }

            // The top row selects the cards and the bottom row their BuyButton children. The new
            // item's button is the default selection.
            SetNavGrid(new string[,] { { "PickOld", "PickNew" }, { "PickOld,BuyButton", "PickNew,BuyButton" } });

            SelectDefault("PickNew,BuyButton");
        }

        public override void CreateControls()
        {
           
        }
        

        public override bool OnCommand(string Command)
        {
                if (Command == "UseOld")
                {
                    // In the reroll state, choosing the old item instead spawns a chest at the
                    // player's cell and returns to the dungeon, without resetting LuckyCoinState
                    // or setting PickedItem.
                    if (LuckyCoinState == 1)
                    {
                        Manager.SetView("Dungeon");
                        SoundManager.PlaySound("Harp");
                        AdventureController.Controller.SpawnLoot(AdventureController.Controller.Player.CurrentCell, 0, "Chest");
                        return false;
                    }
                    else
                    {
                    MetricsManager.LogEvent("EquipmentChoice:Selected:Old:" + OldItem);
                    SoundManager.PlaySound("Clang2");
                    Manager.SetView("Dungeon");
                    Panel.Clear();
                    // PickedItem is set to 1 on both non-reroll outcomes.
                    Rules.SetGamestateInt("PickedItem", 1);
                    LuckyCoinState = 0;

                    return false;
                    }
                }

                if (Command == "UseNew")
                {LuckyCoinState = 0;
                    MetricsManager.LogEvent("EquipmentChoice:Selected:New:" + NewItem);
                    SoundManager.PlaySound("Clang2");
                    AdventureController.Controller.Equip(NewItem, true);
                    Manager.SetView("Dungeon");
                    Panel.Clear();
                    Rules.SetGamestateInt("PickedItem", 1);
                    return false;
                }

            return false;
        }
    }
}
