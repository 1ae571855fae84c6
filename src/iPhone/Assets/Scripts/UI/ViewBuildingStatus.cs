/*
 * Shows one dialog panel that is sized to its text on entry and returns to the view named by
 * OldView on "Back". EnterView sets the text and commits it so its bounding rectangle is current.
 * It then sizes the border from that rectangle before handing over to the base view.
 */
using UnityEngine;
namespace QualeVel {
	class ViewBuildingStatus : View {
		public Actor Building;
		string Command;

		public string OldView = "Town";
		public ViewBuildingStatus() {
		}
		public override void EnterView() {
			//Size dialog
			this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().text = "Hi";
			this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().Commit();
			float Width = 0;
			// Width is the text width plus 256; height is the text height plus the border's top
			// and bottom insets.
			Width = this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().boundingRect.width + 256;
			float Height = this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().boundingRect.height + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.top + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.bottom;
			this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().width = Width;
			this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().height = Height;
			
			this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().Commit();
			// Runs after resizing, so the base view works with the final dialog size.
			base.EnterView();
		}
		public override void CreateControls() {
			AddControl("Dialog", new ImagePanelControl("GenericDialog", ViewControlAnchor.MidCenter, new Vector3(0,0), "Command-Back"));
			
		}
		public override bool OnCommand (string Command) {
			if (Command == "Back") {
				Manager.SetView(OldView);
			}
			// Every command is reported as handled, including ones other than "Back".
			return true;
		}
		
	}
}
