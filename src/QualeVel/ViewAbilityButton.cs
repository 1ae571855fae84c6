/*
 * Builds one ability button from sprites and keeps it in step with its ability. The constructor
 * lays out a face, a stamina overlay and an icon. Create adds the key tab and the level tab. Every
 * frame, Update refreshes the level text and the stamina overlay, moves an unaffordable selection
 * back to melee, and slides the selected button sideways. A button built with bReal false skips
 * the toggle handling, the key tab, the auto-deselect and the slide.
 */
using System;
using UnityEngine;

namespace QualeVel
{
    public class ViewAbilityButton : ViewControl
    {
        /// <summary>
        /// _nButton picks the key label: slot 0 is the melee slot and higher values are ability
        /// slots. bReal decides whether the button reacts to its ability at all.
        /// </summary>
        public ViewAbilityButton(BaseAdventuringAbility _Ability, ViewControlAnchor _Anchor, Vector3 _Offset, bool bReal = true, int nButton = 0)
        {
            _nButton = nButton;
            this._bReal = bReal;
            this.Ability = _Ability;
            this.Command = "Command-Ability_" + this.Ability.GetCommand();
            base.Anchor = _Anchor;

            base.AddElement("ButtonFace", SpriteManager.Instance.CreateCollidableSprite("AdventureUIAtlas1,icon_skill_bg", exPlane.Anchor.MidCenter, false), false);
            base.Elements["ButtonFace"].name = this.Command;
            base.Width = base.Elements["ButtonFace"].GetComponent<exSprite>().width;
            base.Height = base.Elements["ButtonFace"].GetComponent<exSprite>().height;
            base.Offset = _Offset;

            // The stamina overlay starts blank and Update swaps in a cost icon. It is parented to
            // the face, so its shift of 40 down and -6 in z is measured from the face centre.
            base.AddElement("ButtonStamina", SpriteManager.Instance.CreateCollidableSprite("BaseAtlas1,Blank", exPlane.Anchor.MidCenter, false), false);
            base.Elements["ButtonStamina"].name = this.Command;
            base.Elements["ButtonStamina"].transform.parent = base.Elements["ButtonFace"].transform;
            base.Elements["ButtonStamina"].transform.localPosition += new Vector3(0, -40, -6);

            // The icon starts unhighlighted: any "_highlight" in the ability's sprite name is
            // removed, which matches the unselected branch of Ability_OnToggled.
            base.AddElement("AbilityIcon", SpriteManager.Instance.CreateSprite(Ability.GetSprite().Replace("_highlight", ""), exPlane.Anchor.MidCenter, false), false);
            base.Elements["AbilityIcon"].name = this.Command;
            base.Elements["AbilityIcon"].transform.parent = base.Elements["ButtonFace"].transform;
            base.Elements["AbilityIcon"].transform.localPosition += new Vector3(0, 0, -5);


            // Only real buttons hook OnToggled, and DestroyElements removes this same handler at
            // teardown.
            if (bReal)
            {
                Ability.ClearOnToggled();
                Ability.OnToggled += new System.Action(Ability_OnToggled);
            }
            this.BaseOffset = _Offset;
            return;
        }

        public override void Create()
        {
            // With compass size 4 the button is moved 10000 units along x, far outside the usual
            // layout.
            if (ViewDungeon.CompassSize == 4)
            {
                Offset = new Vector3(10000, 0, 0);
            }

            bool bShowButtonIndicators = false;

            bShowButtonIndicators = false;
            if (_bReal)
            {
                if (ViewDungeon.CompassSize == 3 || bShowButtonIndicators)
                {
                    string InputName;
                    // Slot 0 reads the "Select Melee" input and any other slot reads "Ability N".
                    // For example, slot 2 reads "Ability 2".
                    if (_nButton == 0)
                        InputName = "Select Melee";
                    else
                        InputName = "Ability " + _nButton;

                    string sprite = InputManager.GetControllerSpriteForInput(InputName);
                    // If a controller sprite exists for the input, the tab shows that image at
                    // 0.75 scale. Otherwise a keyboard tab with a digit is built.
                    if (sprite != null)
                    {
                        AddChild("KeyTab", new ViewImage(sprite, ViewControlAnchor.TopLeft, new Vector3(-16, 16, -1), 0.75f, false));
                    }
                    else
                    {
                        AddChild("KeyTab", new ViewImage("AdventureUIAtlas1,skill_pckey_bg", ViewControlAnchor.TopLeft, new Vector3(-1, 0, -1), 1, false));
                        
                        this["KeyTab"].AddElement("Keybind", AssetManager.SmallFontInstance, true);
                        // The digit is the slot number plus one, so slot 0 shows "1" and slot 4
                        // shows "5". A slot above 4 gets no digit set here.
                        if (_nButton == 0)
                            this["KeyTab"].Elements["Keybind"].GetComponent<exSpriteFont>().text = "1";
                        if (_nButton == 1)
                            this["KeyTab"].Elements["Keybind"].GetComponent<exSpriteFont>().text = "2";
                        if (_nButton == 2)
                            this["KeyTab"].Elements["Keybind"].GetComponent<exSpriteFont>().text = "3";
                        if (_nButton == 3)
                            this["KeyTab"].Elements["Keybind"].GetComponent<exSpriteFont>().text = "4";
                        if (_nButton == 4)
                            this["KeyTab"].Elements["Keybind"].GetComponent<exSpriteFont>().text = "5";

                        this["KeyTab"].Elements["Keybind"].GetComponent<exSpriteFont>().Commit();
                        this["KeyTab"].Elements["Keybind"].transform.parent = this["KeyTab"].Elements["ButtonFace"].transform;
                        this["KeyTab"].Elements["Keybind"].transform.localPosition = new Vector3(-2, 2, -1);
                    }
                }
            }

            // The level tab is only built for abilities that can level, and Update relies on this.
            // Update reads LevelTab under the same bCanLevel test and overwrites this "1" with
            // Ability.Level each frame.
            if (Ability.bCanLevel)
            {
                AddChild("LevelTab", new ViewImage("AdventureUIAtlas1,skill_level_bg", ViewControlAnchor.BotRight, new Vector3(16, 8, -1), 1, false));

                this["LevelTab"].AddElement("LevelText", AssetManager.SmallFontInstance, true);
                this["LevelTab"].Elements["LevelText"].GetComponent<exSpriteFont>().text = "1";
                this["LevelTab"].Elements["LevelText"].GetComponent<exSpriteFont>().Commit();
                this["LevelTab"].Elements["LevelText"].transform.parent = this["LevelTab"].Elements["ButtonFace"].transform;
                this["LevelTab"].Elements["LevelText"].transform.localPosition = new Vector3(0, 0, -1);
                
            }
        }

        /// <summary>
        /// C# removes a delegate by matching its target and method, so this fresh delegate matches
        /// the one added in the constructor. Any exception from the removal is swallowed, so the
        /// base teardown still runs.
        /// </summary>
        public override void DestroyElements()
        {
            if (_bReal)
            {
                try
                {
                    Ability.OnToggled -= new System.Action(Ability_OnToggled);
                }
                catch
                {

                }
            }
            base.DestroyElements();
        }
        public override void Update()
        {
            if (Ability.bCanLevel)
            {
                this["LevelTab"].Elements["LevelText"].GetComponent<exSpriteFont>().text = Ability.Level.ToString();
            }

            if (Parent.bEnabled)
            {
                // The cost picks the sprite by number. Cost 0 shows blank, cost 2 with stamina 3
                // shows "icon_stamina_2", and cost 2 with stamina 1 shows "icon_no_stamina_2".
                if (Ability.GetStaminaCost() == 0)
                    SpriteManager.Instance.SetSprite(Elements["ButtonStamina"], "BaseAtlas1,Blank");
                else
                    if (Ability.GetStaminaCost() <= AdventureController.Controller.Stamina)
                        SpriteManager.Instance.SetSprite(Elements["ButtonStamina"], "AdventureUIAtlas1,icon_stamina_" + Ability.GetStaminaCost());
                    else
                        SpriteManager.Instance.SetSprite(Elements["ButtonStamina"], "AdventureUIAtlas1,icon_no_stamina_" + Ability.GetStaminaCost());
            }

            if (_bReal)
            {
                if (Ability.IsSelected == true && AdventureController.Controller.Stamina < Ability.GetStaminaCost())
                {
                    AdventureController.Controller.SelectDefaultMelee();
                }
                float newOffset = BaseOffset.x + 24;
                if (Rules.GetHandedness() == "Left")
                {
                    newOffset = BaseOffset.x - 24;
                }

                if (Ability.IsSelected == true && Offset.x != newOffset)
                {
                    // The target is BaseOffset plus 24 units, or minus 24 for left-handed play.
                    // MoveTowards travels at most 400 units a second, about 6.7 units a frame at
                    // 60 frames a second, so the slide takes about four frames. The parent re-lays
                    // out after each step.
                    Offset = Vector3.MoveTowards(Offset, new Vector3(newOffset, Offset.y, Offset.z), Time.deltaTime * 400);
                    Parent.InternalLayout();
                }
                else if (Ability.IsSelected == false && Offset.x != BaseOffset.x)
                {
                    Offset = Vector3.MoveTowards(Offset, new Vector3(BaseOffset.x, Offset.y, Offset.z), Time.deltaTime * 400);
                    Parent.InternalLayout();
                    // If the step has not reached BaseOffset, Offset is set to it outright, so the
                    // return to rest ends within one frame.
                    if (Offset.x != BaseOffset.x)
                    {
                        Offset = BaseOffset;
                    }
                }
            }
        }

        /// <summary>
        /// Both branches set the same face background and differ only in the icon. The selected
        /// state uses the full sprite name, and the unselected state drops "_highlight".
        /// </summary>
        void Ability_OnToggled()
        {
            if (Ability.IsSelected == true)
            {
                SpriteManager.Instance.SetSprite(Elements["ButtonFace"], "AdventureUIAtlas1,icon_skill_bg");
                SpriteManager.Instance.SetSprite(Elements["AbilityIcon"], Ability.GetSprite());
            }
            else
            {
                SpriteManager.Instance.SetSprite(Elements["ButtonFace"], "AdventureUIAtlas1,icon_skill_bg");
                SpriteManager.Instance.SetSprite(Elements["AbilityIcon"], Ability.GetSprite().Replace("_highlight", ""));
            }
        }

        public BaseAdventuringAbility Ability;
        private Vector3 BaseOffset;
        public bool _bReal;
        public int _nButton;

        private String Command;
    }
}
