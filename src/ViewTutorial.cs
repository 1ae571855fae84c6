/*
 * Shows a tutorial dialog as an overlay view driven by QuestManager.TutorialText. While that text
 * is non-empty, each Update enters the view and pushes the text into the dialog; once it is null
 * or empty, the view is left. The Text setter resizes the dialog's bordered image to fit the
 * committed text. A finger press returns to OldView and runs OnClose once; a command containing
 * "Back" clears the tutorial text, so the next Update leaves.
 */
using UnityEngine;

namespace QualeVel {
internal class ViewTutorial : View {
    /// <summary>
    /// Called at most once per close, then cleared; its result is ignored.
    /// </summary>
    public System.Func<bool> OnClose = null;
    
    public string _Text = string.Empty;
    
    public string Text {
        get {
            return _Text;
            }
        set {
            // Unchanged text returns early, so Update's per-frame assignment rebuilds nothing.
            if(_Text == value)
                return;
            _Text = value;
            this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().text = Text;
            this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().Commit();
            // Width is the screen width plus 256. Height is the text's bounding height plus 64
            // plus the border's top and bottom, e.g. 100 + 64 + 20 + 20 = 204.
            float Width = Screen.width+256;
            float Height = this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().boundingRect.height+64+this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.top+this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.bottom;
            // Gives the image a box collider set to resize automatically with the sprite.
            this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().AddBoxCollider();
            this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().autoResizeCollision = true;
            this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().autoLength = true;
            this["Dialog"].Elements["Image"].GetComponent<exCollisionHelper>().UpdateCollider();            
            this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().width = Width;
            this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().height = Height;
            this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().Commit();
            InternalLayout(false);
            }
        }

    public string OldView = "Town";
    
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
        // The "Town" scene uses its own dialog asset; every other scene uses the general one.
        if(ViewManager.Manager.SceneName == "Town"){
            AddControl("Dialog", new ImagePanelControl("TownTutorialDialog", ViewControlAnchor.TopCenter, new Vector3(0, -130), "Command-Back"));
        }else{
            AddControl("Dialog", new ImagePanelControl("TutorialDialog", ViewControlAnchor.TopCenter, new Vector3(0, -130), "Command-Back"));
        }
    }

    /// <summary>
    /// Any finger press closes the tutorial: it switches to OldView, then calls and clears OnClose.
    /// </summary>
    public override bool OnFingerDown(int FingerIndex, Vector2 FingerPos)
    {
        Manager.SetView(OldView);
        if(OnClose != null)
            OnClose();
        OnClose = null;
        return true;
    }

    public override bool OnCommand(string Command)
    {       
        // Clearing the text lets Update leave the view; every command is reported as handled.
        if(Command.Contains("Back"))
            QuestManager.TutorialText = null;
        return true;
    }
    
    public override void Update()
    {
        // Checked every frame, so the view's state follows whether tutorial text is present.
        if(string.IsNullOrEmpty(QuestManager.TutorialText)){
            InternalLeaveView();
            }else{
            InternalEnterView();
            Text = QuestManager.TutorialText;
        }
    }
    }
}
