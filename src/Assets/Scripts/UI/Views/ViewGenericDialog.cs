/*
 * A modal message popup with a title, clipped body text and one OK button, built over a tiled
 * background by CreateControls. Setting Text clips it, then resizes the dialog's bordered image,
 * its collider and the panel from the label font's bounding rect before laying out again, so the
 * "Dialog" children must already exist when Text or Title is set. Closing happens on a finger
 * press, or through OnCommand("Back"), which Update calls on the Accept, Back or Wait input.
 * Closing requests a switch to OldView and then runs OnClose and AfterView, clearing each so it
 * fires at most once per showing.
 */
using UnityEngine;

namespace QualeVel
{
    class ViewGenericDialog : View
    {
        public string _Text = string.Empty;
        public string _Title = string.Empty;
        /// <summary>
        /// ID of the view that closing switches back to; stays "Town" when nothing sets it.
        /// </summary>
        public string OldView = "Town";

        string Command;

        /// <summary>
        /// Invoked on close after the view switch is requested; its bool result is ignored and the
        /// field is then cleared.
        /// </summary>
        public System.Func<bool> OnClose;
        /// <summary>
        /// Invoked on close after OnClose, then cleared, so a reused dialog does not fire a
        /// callback from an earlier showing.
        /// </summary>
        public System.Action AfterView;

        public ViewGenericDialog()
        {
        }
        public string Text
        {
            get{
                return _Text;
            }
            set
            {
                // The incoming value is clipped with ViewChat.ClipText against the label font and
                // a 500 limit, and the clipped string is what _Text keeps.
                string NewText = ViewChat.ClipText(value, (this["Dialog"]["Text"] as ViewLabel).Font, 500);
                Debug.Log(NewText);

                _Text = NewText;
                (this["Dialog"]["Text"] as ViewLabel).Text = Text;               
                
                float MinWidth = 500;
                // Width follows the rendered text plus 256 but never drops below 500: 200-wide
                // text gives max(500, 456) = 500, while 400-wide text gives 656.
                float Width = Mathf.Max(MinWidth, (this["Dialog"]["Text"] as ViewLabel).Font.boundingRect.width + 256);
                // Height stacks text height, the border's top and bottom insets and 80; e.g.
                // 60-high text with 20-pixel borders gives 60 + 20 + 20 + 80 = 180.
                float Height = (this["Dialog"]["Text"] as ViewLabel).Font.boundingRect.height + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.top + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.bottom + 80;

                // Small form factors get 70 more height, where CreateControls places a 140-high OK
                // button instead of a 70-high one.
                if (Rules.IsSmallFormFactor())
                {
                    Height = Height + 70;
                }

                // The image's box collider is added with automatic resizing before the border gets
                // its new size and is committed.
                this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().AddBoxCollider();
                this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().autoResizeCollision = true;
                this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().autoLength = true;
                this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().UpdateCollider();
                this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().width = Width;                
                this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().height = Height;
                this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().Commit();

                // The control's own size is kept equal to the image so InternalLayout positions
                // the children against the new bounds.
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
                // Layout runs again so the title is placed for its new text.
                InternalLayout();
            }
        }

        public override void EnterView()
        {
            base.EnterView();                        
        }

        public override void LeaveView()
        {
            base.LeaveView();            
        }

        public override void CreateControls()
        {
            AddControl("Background", new ViewBackground("Images/UI/bg_tile_light", Depth + 1, 1));

            AddControl("Dialog", new ImagePanelControl("GenericDialog", ViewControlAnchor.MidCenter, new Vector3( 0, 0 ), "Command-Back"));
            this["Dialog"].AddChild("Title", new ViewLabel(string.Empty, ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, -20, -10)));
            (this["Dialog"]["Title"] as ViewLabel).SetBrown();
            this["Dialog"].AddChild("Text", new ViewLabel(string.Empty, ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, -110, -10)));

            // Small form factors get an OK button twice the size, sitting 60 below the bottom
            // anchor instead of 10.
            if (Rules.IsSmallFormFactor())
            {
                this["Dialog"].AddChild("OK", new ViewGenericButton("OK", 400, 140, ViewControlAnchor.BotCenter, new Vector3(0, -60, -5), "Command-Back"));
            }
            else
            {
                this["Dialog"].AddChild("OK", new ViewGenericButton("OK", 200, 70, ViewControlAnchor.BotCenter, new Vector3(0, -10, -5), "Command-Back"));
            }
        }        

        /// <summary>
        /// A finger press anywhere in the view closes it with the same steps as the "Back" command.
        /// </summary>
        public override bool OnFingerDown(int FingerIndex, Vector2 FingerPos)
        {
            Manager.SetView(OldView);
            if (OnClose != null)
            {
                OnClose();
            }
            OnClose = null;
            if (AfterView != null)
            {
                AfterView();
            }
            AfterView = null;
            return true;
        }

        public override void Update()
        {
            if (InputManager.GetInputDown("Accept") || InputManager.GetInputDown("Back") || InputManager.GetInputDown("Wait"))
            {
                OnCommand("Back");
            }
        }
        
        public override bool AnyKeyDown()
        {
            return true;
        }

        public override bool OnCommand(string Command)
        {
            // Only "Back" closes the dialog; every other command is still reported as handled by
            // returning true.
            if (Command == "Back")
            {
                Manager.SetView(OldView);
                if (OnClose != null)
                {
                    OnClose();
                }
                OnClose = null;
                if (AfterView != null)
                {
                    AfterView();
                }
                AfterView = null;
            }
            return true;
        }
    }
}
