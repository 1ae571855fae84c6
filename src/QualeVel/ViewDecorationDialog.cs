/*
 * Shows a dialog announcing an unlocked decoration. The dialog has a title, body text, an OK
 * button and a preview of the building's image. CreateControls builds the control tree once.
 * EnterView then fills the preview from the blueprint named by Building, positioning and scaling
 * it from that blueprint's tags. Any tap, the Accept, Back or Wait input, or the "Back" command
 * returns to OldView. OnClose then runs once and is cleared.
 */
using System;
using UnityEngine;

namespace QualeVel
{
	class ViewDecorationDialog : View
	{
		private string Command;
		public string _Text = string.Empty;
		public string _Title = string.Empty;
		/// <summary>
		/// Called after the view switches back. It is cleared after each close, so a new callback
		/// must be set before each showing.
		/// </summary>
		public Func<bool> OnClose;
		
		public string Building = "Cottage";

		public string OldView = "Town";
		
		public ViewDecorationDialog()
		{	
		}
		
		public string Title {
			get { return _Title; }
			// The title label updates immediately and the dialog is laid out again.
			set { _Title = value; (this["Dialog"]["Title"] as ViewLabel).Text = Title; InternalLayout(false); }
		}
		
		public override void EnterView()
		{
			(this["PickBackground"]["PickImage"] as ViewImage).Image = ActorFactory.Factory.Blueprints[Building].GetTag("Image_Default", string.Empty);
			Vector3 O = new Vector3(0, -25, -5);
			float s = 1f;
			
			string[] ppfs = ActorFactory.Factory.Blueprints[Building].GetTag("DecorationBubbleOffset", "0,0,0").Split(',');
			// The tag holds three whole numbers added to the base offset (0, -25, -5). For
			// example, "4,-10,0" gives (4, -35, -5).
			O += new Vector3(Convert.ToInt32(ppfs[0]),Convert.ToInt32(ppfs[1]),Convert.ToInt32(ppfs[2]));
			
			// Parsed with the invariant culture, so "0.8" reads as 0.8 on any system locale.
			s = Convert.ToSingle(ActorFactory.Factory.Blueprints[Building].GetTag("DecorationBubbleScale", "1"), System.Globalization.CultureInfo.InvariantCulture);
			
			(this["PickBackground"]["PickImage"] as ViewImage).Offset = O;
			(this["PickBackground"]["PickImage"] as ViewImage).Sprite.ppfScale = new Vector2(s,s);
			
			(this["Dialog"]["Text"] as ViewLabel).Text = _Text;
			InternalLayout(false);
			base.EnterView();
		}
		
		public override void LeaveView()
		{
			base.LeaveView();
		}
		
		public override void CreateControls()
		{
			AddControl("Background", new ViewBackground("Images/UI/bg_tile_light", Depth+1f));
			AddControl("Dialog", new ImagePanelControl("GenericDialog",
				ViewControlAnchor.MidCenter, new Vector3(0, 0), "Command-Back", 512, 384));
			this["Dialog"].AddChild("Title", new ViewLabel("DECORATION UNLOCKED!", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, -20, -10)));
			this["Dialog"].AddChild("Text", new ViewLabel(string.Empty, ViewLabelSize.Medium, ViewControlAnchor.MidCenter, new Vector3(0, -100, -10)));

			(this["Dialog"]["Title"] as ViewLabel).SetBrown();
			(this["Dialog"]["Text"] as ViewLabel).SetBrown();

			AddControl("PickBackground", new ViewImage("TownUIAtlas1,deco_bg", ViewControlAnchor.MidCenter, new Vector3(0,2,-5), 0.65f));
			// The preview's sprite is anchored at its bottom centre, so the offsets and scale from
			// EnterView apply from the image's base.
			this["PickBackground"].AddChild("PickImage", new ViewImage("BaseAtlas1,Blank", ViewControlAnchor.MidCenter, new Vector3(0,-25,-5), 0.65f));
			(this["PickBackground"]["PickImage"] as ViewImage).Sprite.anchor = exPlane.Anchor.BotCenter;
			
			this["Dialog"].AddChild("OK", new ViewGenericButton("OK", 200, 70, ViewControlAnchor.BotCenter, new Vector3(0,-10,-5), "Command-Back", string.Empty, true));
		}
		

		/// <summary>
		/// Any finger press closes the dialog, whether or not it lands on the OK button.
		/// </summary>
		public override bool OnFingerDown(int FingerIndex, Vector2 FingerPos)
		{
			Manager.SetView(OldView);
			
			if (OnClose != null)
				OnClose();
			
			OnClose = null;
			return true;
		}
		
		public override void Update()
		{
			if (InputManager.GetInputDown("Accept") || InputManager.GetInputDown("Back") || InputManager.GetInputDown("Wait"))
				OnCommand("Back");
		}

		/// <summary>
		/// Returning true reports every key as handled.
		/// </summary>
		public override bool AnyKeyDown()
		{
			return true;
		}
		
		/// <summary>
		/// Only "Back" closes the dialog. Every command, recognised or not, returns true.
		/// </summary>
		public override bool OnCommand(string Command)
		{
			if (Command == "Back")
			{
				Manager.SetView(OldView);
				
				if (OnClose != null)
					OnClose();
				
				OnClose = null;
			}
			
			return true;
		}
	}
}
