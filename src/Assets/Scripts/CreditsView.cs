/*
 * Builds a scrolling credits screen from the Data/Credits text resource. The screen has a tiled
 * background, a back button, a vertical panel filled one line at a time, and a scrollbar tied to
 * that panel. Lines that start with "~" become section headings with a backdrop and decorative
 * strips, and all other lines become small labels. Keys, input directions, scroll commands and the
 * mouse wheel all go through OnWheel. The Back command returns to whichever of the MainMenu, Town
 * or Dungeon views matches ViewSystem.Mode.
 */
using System;
using System.Linq;
using UnityEngine;
using eDialogMode = QualeVel.DialogView.eDialogMode;

namespace QualeVel
{
	class CreditsView : View
	{
		public CreditsView()
		{
		}
		
		public override void CreateControls()
		{
			AddControl("Background", new ViewImage("BaseAtlas1,Blank", ViewControlAnchor.MidCenter, new Vector3(0.0f, 0.0f, 1000.0f), 1.0f, true));
			String spriteName = "Credits/cr_bg_tile";
			// The tile sprite is stretched 40 times and its texture is repeated 40 times on each
			// axis, so each repeat keeps the texture's own size while covering a far larger area.
			this["Background"].AddElement("tile", SpriteManager.Instance.CreateDumbSprite(spriteName), true);
			this["Background"].Elements["tile"].transform.localScale = new Vector3(40.0f, 40.0f);
			this["Background"].Elements["tile"].GetComponent<Renderer>().material.mainTextureScale = new Vector2(40.0f, 40.0f);
			
			this["Background"].Elements["tile"].name = "_!_tile0";
			
			AddControl("BackButton", new ButtonControl("BaseAtlas1,cr_button_arrow", "BaseAtlas1,cr_button_arrow_highlight", ViewControlAnchor.TopLeft, new Vector3(12.0f, -12.0f, -5.0f), "Command-Back", 1.0f));
			
			
			// orthographicSize is half the visible height, so doubling it gives the full height,
			// and width follows the screen aspect; for example, size 384 on 1920x1080 gives height
			// 768 and width about 1365.3.
			float height = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize * 2;
            float width = height * Screen.width / Screen.height;
			
			AddControl("CreditsPanel", new ViewPanel(ViewPanelScrolling.Vertical, ViewControlAnchor.TopLeft));
			
			(this["CreditsPanel"] as ViewPanel).ScrollSnapY = 1.0f;
			this["CreditsPanel"].Anchor = ViewControlAnchor.TopLeft;
			this["CreditsPanel"].Position = new Vector3(0.0f, 0, 0);
			this["CreditsPanel"].Offset = new Vector3(0.0f, 0, 0);
			this["CreditsPanel"].Width = width;
			// Height and scroll range are fixed at 3000 and 0..1000, whatever the number of lines
			// in the credits file.
			this["CreditsPanel"].Height = 3000;
			(this["CreditsPanel"] as ViewPanel).ScrollMin = 0;
			(this["CreditsPanel"] as ViewPanel).ScrollMax = 1000;
			TextAsset TextAsset = Resources.Load("Data/Credits") as TextAsset;
			
			
			// The counter goes up for every line, headings included, so each child name stays
			// unique within the panel.
			int text = 0;
			// This is the running y cursor, starting 100 below the panel top and moving down as
			// each line is placed.
			float TitleStart = -100;
			foreach(string line in TextAsset.text.Split('\n'))
			{
				if(line.StartsWith("~"))
				{
					// For a heading, the backdrop sits at the cursor and the label 12 below it;
					// Replace removes every "~" in the line, not only the first one.
					this["CreditsPanel"].AddChild("CreditsText2a_" + text, new ViewImage("BaseAtlas1,cr_title_bg", exPlane.Anchor.MidCenter, ViewControlAnchor.TopCenter, new Vector3(0.0f, TitleStart, 9.0f), false, 1.0f));	
					this["CreditsPanel"].AddChild("CreditsText2b_" + text, new ViewLabel(line.Replace("~",string.Empty), ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0.0f, TitleStart-12.0f, 0.0f),0));
					(this["CreditsPanel"]["CreditsText2b_" + text] as ViewLabel).SetBrown();
					(this["CreditsPanel"]["CreditsText2b_" + text] as ViewLabel).Font.ppfScale = new Vector2(0.8f, 0.8f);
					
					// The middle strip is parented to the backdrop's sprite so it moves with it,
					// sits 32 below it, and is stretched and texture-repeated 15 times.
					this["CreditsPanel"]["CreditsText2a_" + text].AddElement("ballmiddle", SpriteManager.Instance.CreateDumbSprite("Credits/cr_balls_middle"), true);
					 this["CreditsPanel"]["CreditsText2a_" + text].Elements["ballmiddle"].transform.parent = (this["CreditsPanel"]["CreditsText2a_" + text] as ViewImage).Sprite.gameObject.transform;
					 this["CreditsPanel"]["CreditsText2a_" + text].Elements["ballmiddle"].transform.localPosition = new Vector3(0, -32,-1 );
					 this["CreditsPanel"]["CreditsText2a_" + text].Elements["ballmiddle"].transform.localScale = new Vector3(15.0f, 1.0f);
					this["CreditsPanel"]["CreditsText2a_" + text].Elements["ballmiddle"].GetComponent<Renderer>().material.mainTextureScale = new Vector2(15.0f,1.0f);
					// Edge pieces go at x -297 and 311, 57 below the cursor; only the left one is
					// mirrored with HFlip.
					this["CreditsPanel"].AddChild("LeftBalls" + text, new ViewImage("BaseAtlas1,cr_balls_edge", exPlane.Anchor.MidCenter, ViewControlAnchor.TopCenter, new Vector3(-297.0f,TitleStart-32-25, 8.0f), false, 1.0f));
					(this["CreditsPanel"]["LeftBalls" + text] as ViewImage).Sprite.HFlip();
					this["CreditsPanel"].AddChild("RightBalls" + text, new ViewImage("BaseAtlas1,cr_balls_edge", exPlane.Anchor.MidCenter, ViewControlAnchor.TopCenter, new Vector3(311.0f,TitleStart-32-25, 8.0f), false, 1.0f));
					
					TitleStart-= 100;
				}
				else
				{
					// Empty lines also get a label and still use 32 units of space.
					this["CreditsPanel"].AddChild("CreditsText" + text, new ViewLabel(line, ViewLabelSize.Tiny, ViewControlAnchor.TopCenter, new Vector3(0.0f, TitleStart, 0.0f),0));	
					(this["CreditsPanel"]["CreditsText" + text] as ViewLabel).SetDarkBrown();
					TitleStart -= 32;
				}
				
				text++;
			}
			
			
			
			
			
					
			AddControl("PanelScrollbar", new ViewPanelScrollbar((this["CreditsPanel"] as ViewPanel), ViewControlAnchor.MidRight, new Vector3(-20.0f, 0.0f, -1.0f), 600));
			
		}
		
		public override void Update()
		{
			if(InputManager.GetKeyDown(KeyCode.PageDown) || InputManager.GetInputDown("South"))
			{
				OnWheel(-32.0f);
			}
			if(InputManager.GetKeyDown(KeyCode.PageUp) || InputManager.GetInputDown("North"))
			{
				OnWheel(32.0f);
			}
		}
		
		/// <summary>
		/// The amount is negated and multiplied by 6, so PageDown's -32 scrolls by +192 and
		/// PageUp's 32 by -192.
		/// </summary>
		public override void OnWheel(float Amount)
		{
			(this["CreditsPanel"]as ViewPanel).Scroll(0, -Amount*6, true);
		}
		
		/// <summary>
		/// Commands are matched by substring, so the back button's "Command-Back" matches "Back".
		/// Every command returns true, and if Mode matches none of the three names, Back changes no
		/// view.
		/// </summary>
		public override bool OnCommand(string Command)
		{
			if(Command.Contains("ScrollDown"))
			{
				OnWheel(-32.0f);
				return true;
			}
			if(Command.Contains("ScrollUp"))
			{
				OnWheel(32.0f);
				return true;
			}
			if(Command.Contains("Back"))
			{
				if(ViewSystem.Mode == "MainMenu")
				{
					ViewManager.Manager.SetView("MainMenu");
				}
				if(ViewSystem.Mode == "Town")
				{
					ViewManager.Manager.SetView("Town");
				}
				if(ViewSystem.Mode == "Dungeon")
				{
					ViewManager.Manager.SetView("Dungeon");
				}
			}
			return true;
		}
	}
}
