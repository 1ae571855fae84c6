/*
 * Lets the player spend an upgrade point on one of up to four levelable abilities. ViewLevelUp
 * collects the player class's abilities that have bCanLevel set and lays each out as an
 * UpgradeAbilityTile in a corner of a full-screen dialog. It builds a navigation grid from the
 * tiles whose Available flag was set while they created their controls. A tile's button issues
 * Pick plus the tile index. OnCommand rechecks the same level rules, spends the point, levels the
 * ability, refreshes the dungeon's ability controls and returns to the Dungeon view.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QualeVel
{
    /// <summary>
    /// One ability's card: its name, its per-level description text and, if the player's level
    /// allows it, an Unlock or Upgrade button. The button's command carries n, the tile's index in
    /// ViewLevelUp's ability list.
    /// </summary>
    class UpgradeAbilityTile : ViewControl
    {
        public BaseAdventuringAbility Ability;
        public int n;
        /// <summary>
        /// Set to true by Create only when the Unlock/Upgrade button is added. ViewLevelUp uses it
        /// to decide which grid cells can be navigated to.
        /// </summary>
        public bool Available;

        public UpgradeAbilityTile(BaseAdventuringAbility _Ability, ViewControlAnchor _Anchor, Vector3 _Offset, int _Width, int _Height, int nAbility)
        {
            n = nAbility;
            Ability = _Ability;

            Anchor = _Anchor;
            Offset = _Offset;
            Width = _Width;
            Height = _Height;
        }

        /// <summary>
        /// Returns the player level needed to raise a non-ultimate ability from CurrentLevel. Going
        /// from 1 to 2 needs level 4 and from 2 to 3 needs level 6. Every other level, including 0,
        /// returns 0, so unlocking a level-0 ability has no level requirement.
        /// </summary>
        public static int RequiredLevel(int CurrentLevel)
        {
            if (CurrentLevel == 1)
            {
                return 4;
            }

            if (CurrentLevel == 2)
            {
                return 6;
            }

            return 0;
        }

        public override void Create()
        {
            AddChild("Border", new ImagePanelControl("WhiteRoundBorder2Prefab", ViewControlAnchor.MidCenter, new Vector3(0, 0, 0), "", Width + 5, Height));
            AddChild("Border2", new ImagePanelControl("AbilityBorder1Prefab", ViewControlAnchor.MidCenter, new Vector3(0, -10, -1), "", Width, Height - 80));

            // The ability button sits in its own 128-unit background at the top-right corner,
            // which is why the title width is limited to Width - 130.
            AddChild("ButtonBackground", new ImagePanelControl("WhiteRoundBorder2Prefab", ViewControlAnchor.TopRight, new Vector3(0, 0, -1), "", 128, 128));
            
            this["ButtonBackground"].AddChild("Button", new ViewAbilityButton(Ability, ViewControlAnchor.MidCenter, new Vector3(0, 0, -1), false, 0));
            
            if (Rules.IsSmallFormFactor())
            {
                AddChild("Title", new ViewLabel(Ability.GetName() , ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(16, -10, -3), Width - 130));
                GetChild<ViewLabel>("Title").SetBrown();
            }
            else
            {
                AddChild("Title", new ViewLabel(Ability.GetName() , ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(36, -15, -3), Width - 130));
                GetChild<ViewLabel>("Title").SetBrown();
            }

            ViewControl _Border = this["Border2"];

            string[] _LevelTextLines = Ability.GetLevelTextLines();
            // Abilities without per-level lines show one text block. Otherwise each level gets its
            // own numbered row.
            if (_LevelTextLines == null)
            {
                if (Rules.IsSmallFormFactor())
                {
                    _Border.AddChild("Text", new ViewLabel(Ability.GetLevelText(), ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(20, -20, -3), Width - 150));
                }
                else
                {
                    _Border.AddChild("Text", new ViewLabel(Ability.GetLevelText(), ViewLabelSize.Smaller, ViewControlAnchor.TopLeft, new Vector3(20, -20, -3), Width - 150));
                }
                _Border.GetChild<ViewLabel>("Text").SetDarkBrown();
            }
            else
            {
                // _RandomWordOffset is the running vertical position of the rows. After each row
                // it moves down by that row's text height plus 10.
                float _RandomWordOffset = 0;
                for (int _ALine = 0; _ALine < _LevelTextLines.Length; _ALine++)
                {
                    if (Rules.IsSmallFormFactor())
                    {
                        // Rows start narrow (Width - 165) and widen to Width - 50 once the offset
                        // reaches -55. For example, with row heights of 30 and 25 the offsets are
                        // 0, -40 and -75, so only the third row is wide.
                        float n = Width - 165;
                        if (_RandomWordOffset <= -55f) n = Width - 50;

                        _Border.AddChild("LevelLabel" + _ALine, new ViewLabel((_ALine + 1).ToString() + ":", ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(18, -20 + _RandomWordOffset, -3), n));
                        // Every row except the one matching the ability's current level is
                        // darkened, so the current level stands out.
                        if (Ability.Level != _ALine + 1)
                        {
                            _Border.GetChild<ViewLabel>("LevelLabel" + _ALine).SetDarkBrown();
                        }

                        _Border.AddChild("Text" + _ALine, new ViewLabel(_LevelTextLines[_ALine], ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(42, -20 + _RandomWordOffset, -3), n));
                        if (Ability.Level != _ALine + 1)
                        {
                            _Border.GetChild<ViewLabel>("Text" + _ALine).SetDarkBrown();
                        }

                        _RandomWordOffset -= _Border["Text" + _ALine].Height + 10;
                    }
                    else
                    {
                        // Same layout as the small-form-factor branch, with smaller text and
                        // slightly different x positions.
                        float n = Width - 165f;
                        if (_RandomWordOffset <= -55f) n = Width - 50;

                        _Border.AddChild("LevelLabel" + _ALine, new ViewLabel((_ALine + 1).ToString() + ":", ViewLabelSize.Smaller, ViewControlAnchor.TopLeft, new Vector3(20, -20 + _RandomWordOffset, -3), n));
                        if (Ability.Level != _ALine + 1)
                        {
                            _Border.GetChild<ViewLabel>("LevelLabel" + _ALine).SetDarkBrown();
                        }

                        _Border.AddChild("Text" + _ALine, new ViewLabel(_LevelTextLines[_ALine], ViewLabelSize.Smaller, ViewControlAnchor.TopLeft, new Vector3(40, -20 + _RandomWordOffset, -3), n));
                        if (Ability.Level != _ALine + 1)
                        {
                            _Border.GetChild<ViewLabel>("Text" + _ALine).SetDarkBrown();
                        }

                        _RandomWordOffset -= _Border["Text" + _ALine].Height + 10;
                    }
                }
            }

            string _Slot = "Ability 1";
            if (n == 1)
                _Slot = "Ability 2";
            if (n == 2)
                _Slot = "Ability 3";
            if (n == 3)
                _Slot = "Ability 4";

            int _BW = 180;
            int _BH = 60;
            int yMod = 0;
            if (Rules.IsSmallFormFactor())
            {
                _BW = 300;
                _BH = 90;
                yMod = -20;
            }

            // Abilities at their cap (level 3 for normal abilities, level 2 for ultimates) get no
            // button here, so Available stays false.
            if (Ability.Level >= 3 || (Ability.bUltimate == true && Ability.Level >= 2))
            {
                if (Ability.Level == 1)
                {
                    AddChild("Unlocktext", new ViewLabel("Max level", ViewLabelSize.Small, ViewControlAnchor.BotLeft, new Vector3(12, 12, -8), 0f));
                }
            }
            else
            {
                if (Ability.bUltimate == true)
                {
                    // Ultimates unlock and upgrade every 5 player levels: from level 0 the player
                    // needs level 5, and from level 1 needs level 10. The label computes the same
                    // value as 5 + Level * 5.
                    if (AdventureController.Controller.Level >= (Ability.Level + 1) * 5)
                    {
                        AddChild("Unlock", new ViewGenericButton(Ability.Level != 0 ? "Upgrade" : "Unlock", _BW, _BH, ViewControlAnchor.BotCenter, new Vector3(0, -8 + yMod, -2), "Command-Pick" + n, "", true));
                        Available = true;
                    }
                    else
                    {
                        AddChild("Unlocktext", new ViewLabel("Requires level " + (5 + (Ability.Level * 5)), ViewLabelSize.Small, ViewControlAnchor.BotCenter, new Vector3(0, 52, -8), 0f));
                    }
                }
                else
                {
                    // A level-0 ability always passes this check because RequiredLevel returns 0
                    // for it.
                    if (AdventureController.Controller.Level >= UpgradeAbilityTile.RequiredLevel(Ability.Level))
                    {
                        AddChild("Unlock", new ViewGenericButton(Ability.Level != 0 ? "Upgrade" : "Unlock", _BW, _BH, ViewControlAnchor.BotCenter, new Vector3(0, -8 + yMod, -2), "Command-Pick" + n, "", true));
                        Available = true;
                    }
                    else
                    {
                        // Only levels 1 and 2 get a requirement label, and these texts repeat the
                        // values from RequiredLevel.
                        if (Ability.Level == 1)
                        {
                            AddChild("Unlocktext", new ViewLabel("Requires level 4", ViewLabelSize.Small, ViewControlAnchor.BotCenter, new Vector3(0, 52, -8), 0f));
                        }

                        if (Ability.Level == 2)
                        {
                            AddChild("Unlocktext", new ViewLabel("Requires level 6", ViewLabelSize.Small, ViewControlAnchor.BotCenter, new Vector3(0, 52, -8), 0f));
                        }
                    }
                }
            }

            SetNoTween();
        }
    }

    class ViewLevelUp : View
    {
        /// <summary>
        /// Levelable abilities in display order. An ability's index in this list is its tile index
        /// n and the number after Pick in commands.
        /// </summary>
        List<BaseAdventuringAbility> Abilities;

        public ViewLevelUp()
        {
        }

        public override void EnterView()
        {
            // Rebuilt on every entry so that the Pick indices match the tiles created below.
            Abilities = new List<BaseAdventuringAbility>();
            this["Dialog"].ClearChildrenOnly();
            this["Dialog"].AddChild("Topbar", new ViewImage("TownUIAtlas1,top_bar_middle", exPlane.Anchor.MidCenter, ViewControlAnchor.TopCenter, new Vector3(0, 65, 1), false, 1f));
            ((ViewImage)this["Dialog"]["Topbar"]).Sprite.customSize = true;
            // The orthographic size is half the camera's visible height in world units, so _h is
            // the full height and _W the width at the screen's aspect. For example, size 384 on a
            // 1920x1080 screen gives _h 768 and _W about 1365.
            float _h = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize * 2;
            float _W = _h * Screen.width / Screen.height;
            ((ViewImage)this["Dialog"]["Topbar"]).Sprite.width = _W;
            this["Dialog"].AddChild("Label", new ViewLabel("CHOOSE A POWER TO UPGRADE", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, 5, -1), 0f));
            this["Dialog"].GetChild<ViewLabel>("Label").SetBrown();
            int i = 1;
            // Only abilities with bCanLevel set are offered. The counter i is reset below before
            // it is used for layout.
            foreach (BaseAdventuringAbility _Ability in AdventureController.Controller.PlayerClass._Abilites)
            {
                if (_Ability.bCanLevel == false)
                    continue;
                
                Abilities.Add(_Ability);
                ++i;
            }

            i = 0;
            foreach (BaseAdventuringAbility _Ability in Abilities)
            {
                ViewControlAnchor _Anchor = ViewControlAnchor.MidCenter;
                Vector3 _Pos = new Vector3(0, 0, 0);
                float _Off = 30;
                // Tiles 0 to 3 go to the top-left, top-right, bottom-left and bottom-right
                // corners, 30 units in from the edges, with the top pair a further 75 units down.
                // Any further ability would stay at MidCenter at the origin.
                if (i == 0)
                {
                    _Anchor = ViewControlAnchor.TopLeft;
                    _Pos = new Vector3(_Off, -_Off - 75, -1);
                }

                if (i == 1)
                {
                    _Anchor = ViewControlAnchor.TopRight;
                    _Pos = new Vector3(-_Off, -_Off - 75, -1);
                }

                if (i == 2)
                {
                    _Anchor = ViewControlAnchor.BotLeft;
                    _Pos = new Vector3(_Off, _Off, -1);
                }

                if (i == 3)
                {
                    _Anchor = ViewControlAnchor.BotRight;
                    _Pos = new Vector3(-_Off, _Off, -1);
                }
                // Each tile takes 45% of the visible width and 38% of the visible height.
                this["Dialog"].AddChild("A" + i, new UpgradeAbilityTile(_Ability, _Anchor, _Pos, (int)(_W * 0.45f), (int)(_h * 0.38f), i));
                ++i;
            }

            InternalLayout();
            base.EnterView();
        }

        public override void CreateControls()
        {
            float _h = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize * 2;
            float _W = _h * Screen.width / Screen.height;

            // The dialog is a blank button filling the screen less 20 units on each axis, carrying
            // a TapCommand for Back.
            AddControl("Dialog", new ButtonControl("BaseAtlas1,Blank", ViewControlAnchor.MidCenter, new Vector3(0, 0), "TapCommand{nopunch}-Back"));
            this["Dialog"].Width = _W - 20;
            this["Dialog"].Height = _h - 20;

            AddControl("BackButton", new ButtonControl("TownUIAtlas1,button_arrow", ViewControlAnchor.TopLeft, new Vector2(2, -2), "Command-Back"));
            // Only the second offset assignment takes effect.
            this["BackButton"].Offset = new Vector3(20, -20, -5);
            this["BackButton"].Offset = new Vector3(2, -2, -5);
            (this["BackButton"] as ButtonControl).Sprite.transform.localScale = new Vector3(0.75f, 0.75f, 1);
        }

        public override void Update()
        {
            if (InputManager.GetInputDown("Accept") || InputManager.GetInputDown("Wait"))
            {
                if (CurrentlySelected == null) return;

                if (CurrentlySelected.SelectedCommand == null) return;
                // Unlike the other views, the stripped command is fired through ViewManager rather
                // than passed to this view's OnCommand directly.
                ViewManager.Manager.FireCommand(CurrentlySelected.SelectedCommand.Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
            }
        }

        public override void AfterEnterView()
        {
            // Row 0 holds the back button. Rows 1 and 2 hold the unlock buttons of tiles A0/A1 and
            // A2/A3, with null for tiles that are not Available. The casts read A0 to A3 by name,
            // so EnterView must have laid out four tiles.
            string[,] _Nav = new string[3, 2] { { "BackButton", null }, { ((UpgradeAbilityTile)this["Dialog"]["A0"]).Available == false ? null : "Dialog,A0,Unlock", ((UpgradeAbilityTile)this["Dialog"]["A1"]).Available == false ? null : "Dialog,A1,Unlock" }, { ((UpgradeAbilityTile)this["Dialog"]["A2"]).Available == false ? null : "Dialog,A2,Unlock", ((UpgradeAbilityTile)this["Dialog"]["A3"]).Available == false ? null : "Dialog,A3,Unlock" } };
            SetNavGrid(_Nav);
            // The default selection is the first available tile in index order. If no tile is
            // available, no default is set here.
            for (int i = 0; i < 4; ++i)
            {
                if (((UpgradeAbilityTile)this["Dialog"]["A" + i]).Available == true)
                {
                    SelectDefault("Dialog,A" + i + ",Unlock");
                    break;
                }
            }
        }

        public override bool OnUINavigate(string Dir)
        {
            // From the back-button row, South jumps to the first available tile. Every direction
            // is reported as handled, so nothing else moves the selection off that row.
            if (GridX == 0)
            {
                if (Dir == "South")
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        if (((UpgradeAbilityTile)this["Dialog"]["A" + i]).Available == true)
                        {
                            Select("Dialog,A" + i + ",Unlock");
                            break;
                        }
                    }
                }

                return true;
            }
            if (GridX == 1 && Dir == "North")
            {
                Select("BackButton");
                return true;
            }
            // These four cases move diagonally when the cell straight below or above is null but
            // its neighbour is available. For example, South from A1 goes to A2 when A3 is
            // unavailable.
            if (GridX == 1 && GridY == 0 && Dir == "South" && (((UpgradeAbilityTile)this["Dialog"]["A2"]).Available == false && ((UpgradeAbilityTile)this["Dialog"]["A3"]).Available == true))
            {
                Select("Dialog,A3,Unlock");
                return true;
            }
            if (GridX == 1 && GridY == 1 && Dir == "South" && ((UpgradeAbilityTile)this["Dialog"]["A3"]).Available == false && ((UpgradeAbilityTile)this["Dialog"]["A2"]).Available == true)
            {
                Select("Dialog,A2,Unlock");
                return true;
            }


            if (GridX == 2 && GridY == 0 && Dir == "North" && (((UpgradeAbilityTile)this["Dialog"]["A0"]).Available == false && ((UpgradeAbilityTile)this["Dialog"]["A1"]).Available == true))
            {
                Select("Dialog,A1,Unlock");
                return true;
            }
            if (GridX == 2 && GridY == 1 && Dir == "North" && (((UpgradeAbilityTile)this["Dialog"]["A1"]).Available == false && ((UpgradeAbilityTile)this["Dialog"]["A0"]).Available == true))
            {
                Select("Dialog,A0,Unlock");
                return true;
            }

            return base.OnUINavigate(Dir);
        }

        public override bool AnyKeyDown()
        {
            // Always returns true, reporting every key as handled.
            return true;
        }

        public override bool OnCommand(string Command)
        {
            if (Command.StartsWith("Pick"))
            {
                // The index after Pick is parsed with Convert.ToInt32 each time it is needed and
                // selects an entry from Abilities.
                MetricsManager.LogEvent("Level:Ability:" + PickClassView.SelectedClass + ":" + Command.Replace("Pick", string.Empty));
                if (AdventureController.Controller.UpgradePoints > 0)
                {
                    // The requirement and cap mirror UpgradeAbilityTile.Create: ultimates need
                    // (Level + 1) * 5 and cap at 2, while other abilities use RequiredLevel and
                    // cap at 3. For example, a normal ability at level 1 with the player at level
                    // 5 needs 4, passes, and rises to level 2 for one point.
                    int _Level = UpgradeAbilityTile.RequiredLevel(Abilities[System.Convert.ToInt32(Command.Replace("Pick", string.Empty))].Level);
                    int _MaxLevel = 3;
                    if (Abilities[System.Convert.ToInt32(Command.Replace("Pick", string.Empty))].bUltimate == true)
                    {
                        _Level = (Abilities[System.Convert.ToInt32(Command.Replace("Pick", string.Empty))].Level + 1) * 5;
                        _MaxLevel = 2;
                    }

                    if (AdventureController.Controller.Level >= _Level && Abilities[System.Convert.ToInt32(Command.Replace("Pick", string.Empty))].Level < _MaxLevel)
                    {
                        Abilities[System.Convert.ToInt32(Command.Replace("Pick", string.Empty))].LevelUp();
                        AdventureController.Controller.UpgradePoints--;

                        // The dungeon's ability controls are refreshed before switching back so
                        // that they reflect the new level.
                        ViewManager.Manager.GetView<ViewDungeon>().UpdateAbilityControls();
                        SoundManager.PlaySound("Ding");

                        ViewManager.Manager.SetView("Dungeon");
                    }
                }
                // A Pick that fails any check changes nothing and leaves this view open.
                return false;
            }
            if (Command == "Back")
            {
                // Back also refreshes the dungeon's ability controls before returning.
                ViewManager.Manager.GetView<ViewDungeon>().UpdateAbilityControls();
                ViewManager.Manager.SetView("Dungeon");
                return true;
            }
            return true;
        }
    }
}
