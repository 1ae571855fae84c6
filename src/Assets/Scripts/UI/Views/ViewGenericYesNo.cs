/*
 * A two-choice confirmation popup with a title, clipped text and Yes and No buttons. The static
 * Show fills the instance that ViewManager returns with the current view's ID, title, text and
 * callbacks, and only then opens it as the "_DialogYesNo" popup. A choice reaches OnCommand either
 * from the selected button's command on Accept, or as "No" on Back or Ability 2; it runs the
 * matching callback and then switches back to OldView. LeaveView clears both callbacks so a later
 * Show cannot inherit them.
 */
using UnityEngine;

namespace QualeVel
{
    class ViewGenericYesNo : View
    {
        public string _Text = string.Empty;
        public string _Title = string.Empty;
        public string OldView = "Town";

        string Command;

        public System.Func<bool> OnClose;
        public System.Action OnYes;
        /// <summary>
        /// Optional; with OnNo null, "No" still closes the dialog.
        /// </summary>
        public System.Action OnNo;
        public ViewGenericYesNo()
        {
        }
        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                // Text is clipped against the label font with a 500 limit, and _Text keeps the
                // clipped result.
                string NewText = ViewChat.ClipText(value, (this["Dialog"]["Text"] as ViewLabel).Font, 500);
                Debug.Log(NewText);

                _Text = NewText;
                (this["Dialog"]["Text"] as ViewLabel).Text = Text;

                // Small form factors get 70 extra height, where CreateControls makes the buttons
                // 120 high instead of 100.
                float ExtraHeight = 0f;
                if (Rules.IsSmallFormFactor())
                {
                    ExtraHeight = 70f;
                }

                // Unlike ViewGenericDialog, width follows the text with no minimum: 300-wide text
                // gives 556.
                float Width = (this["Dialog"]["Text"] as ViewLabel).Font.boundingRect.width + 256;
                // Height is text height plus the border's top and bottom plus 80 plus ExtraHeight;
                // 60-high text with 20-pixel borders on a small device gives 60 + 20 + 20 + 80 +
                // 70 = 250.
                float Height = (this["Dialog"]["Text"] as ViewLabel).Font.boundingRect.height + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.top + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.bottom + 80 + ExtraHeight;

                this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().AddBoxCollider();
                this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().autoResizeCollision = true;
                this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().autoLength = true;
                this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().UpdateCollider();
                this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().width = Width;
                this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().height = Height;
                this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().Commit();

                // The control's size is kept equal to the image so InternalLayout places the
                // children against the new bounds.
                this["Dialog"].Width = Width;
                this["Dialog"].Height = Height;

                InternalLayout();
            }
        }
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                _Title = value;
                (this["Dialog"]["Title"] as ViewLabel).Text = Title;
                InternalLayout();
            }
        }

        public override void EnterView()
        {
            base.EnterView();
        }

        public override void LeaveView()
        {
            // Both callbacks are dropped whenever the view is left, before the base handling runs.
            OnYes = null;
            OnNo = null;
            base.LeaveView();
        }

        public override void CreateControls()
        {
            AddControl("Background", new ViewBackground("Images/UI/bg_tile_light", Depth + 1, 1));

            AddControl("Dialog", new ImagePanelControl("GenericDialog", ViewControlAnchor.MidCenter, new Vector3(0, 0), "Command-Back"));
            this["Dialog"].AddChild("Title", new ViewLabel(string.Empty, ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, -20, -10)));
            (this["Dialog"]["Title"] as ViewLabel).SetBrown();
            this["Dialog"].AddChild("Text", new ViewLabel(string.Empty, ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, -110, -10)));

            // Default button size and spacing; small form factors widen the buttons to 280x120 and
            // move each 80 further from the centre.
            int ButtonWidth = 200;
            int ButtonHeight = 100;
            int ButtonOffset = 0;    //horizontal adjustments for YES/NO buttons
            int ButtonYOffset = 0;   //vertical adjustment
            if (Rules.IsSmallFormFactor())
            {
                ButtonWidth = 280;
                ButtonHeight = 120;
                ButtonOffset = 80;
            }

            // Buttons sit 120 left and right of bottom centre, which becomes -200 and 200 with the
            // small-form-factor offset; ButtonYOffset stays 0, so both rest at -10.
            this["Dialog"].AddChild("Yes", new ViewGenericButton("Yes", ButtonWidth, ButtonHeight, ViewControlAnchor.BotCenter, new Vector3(-120 - ButtonOffset, -10 - ButtonYOffset, -5), "Command-Yes"));
            this["Dialog"].AddChild("No", new ViewGenericButton("No", ButtonWidth, ButtonHeight, ViewControlAnchor.BotCenter, new Vector3(120 + ButtonOffset, -10 - ButtonYOffset, -5), "Command-No"));
        }

        public override void AfterEnterView()
        {
            // One row of two cells lets navigation move between Yes and No; Yes starts selected,
            // so a lone Accept runs the "Yes" command.
            SetNavGrid(new string[,] { { "Dialog,Yes", "Dialog,No" } });
            SelectDefault("Dialog,Yes");
        }

        public static void Show(string Title, string Text, System.Action OnYes, System.Action OnNo = null)
        {
            // The current view's ID is recorded before opening, so closing returns there rather
            // than to the "Town" default.
            ViewManager.Manager.GetView<ViewGenericYesNo>().OldView = ViewManager.Manager.CurrentView.ViewID;
            ViewManager.Manager.GetView<ViewGenericYesNo>().Title = Title;
            ViewManager.Manager.GetView<ViewGenericYesNo>().Text = Text;
            ViewManager.Manager.GetView<ViewGenericYesNo>().OnYes = OnYes;
            ViewManager.Manager.GetView<ViewGenericYesNo>().OnNo = OnNo;
            // Opened only after title, text and both callbacks are in place.
            ViewManager.Manager.ShowPopup("_DialogYesNo");
        }

        public override void Update()
        {
            if (InputManager.GetInputDown("Accept"))
            {
                // Accept does nothing when no control is selected or the selection has no command.
                if( CurrentlySelected == null || CurrentlySelected.SelectedCommand == null ) {
                    return;
                }
                // The "Command-" or "Command{nopunch}-" prefix is stripped, so "Command-Yes"
                // becomes "Yes".
                OnCommand(CurrentlySelected.SelectedCommand.Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
                cInput.ClearDownInputs();
            }
            else if (InputManager.GetInputDown("Back") || InputManager.GetInputDown("Ability 2") )
            {
                // Back and Ability 2 both act as No, running OnNo if set.
                OnCommand("No");
                cInput.ClearDownInputs();
            }
        }

        public override bool OnCommand(string Command)
        {
            if (Command == "Yes")
            {
                // Here the callback runs before the switch back to OldView, the reverse of
                // ViewGenericDialog's order.
                if (OnYes != null)
                {
                    OnYes();
                }

                Manager.SetView(OldView);

                return true;
            }
            else
            if (Command == "No")
            {
                if (OnNo != null)
                {
                    OnNo();
                }

                Manager.SetView(OldView);

                return true;
            }
            // Unrecognised commands are reported as handled without closing the dialog.
            return true;
        }
    }
}
