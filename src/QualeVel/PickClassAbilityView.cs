/*
 * Lets the player choose ability option A or B for the class and level held in static fields.
 * EnterView rebuilds the screen with two ClassAbilityTileControl tiles. OnCommand stores the
 * chosen option through ClassManager.SetSelectedAbility and then switches to the Town view.
 */
namespace QualeVel
{
	using UnityEngine;

	class PickClassAbilityView : View
	{
		/// <summary>
		/// These are static and are read each time EnterView and OnCommand run; the defaults are
		/// used if nothing has set them.
		/// </summary>
		public static string SelectedClass = "Farmer";
		public static int Level = 5;
		
		public PickClassAbilityView() : base()
		{
		}
		

		public override bool OnCommand(string Command)
		{
			// The commands handled here correspond to the tiles' "Command-SelectOptionA" and
			// "Command-SelectOptionB" with the prefix removed.
			if (Command == "SelectOptionA")
			{
				ClassManager.SetSelectedAbility(PickClassAbilityView.SelectedClass, PickClassAbilityView.Level, "A");
				ViewManager.Manager.SetView("Town");
				return false;
			}
			else if (Command == "SelectOptionB")
			{
				ClassManager.SetSelectedAbility(PickClassAbilityView.SelectedClass, PickClassAbilityView.Level, "B");
				ViewManager.Manager.SetView("Town");
				// The handled branches still return false, the same as the unmatched case.
				return false;
			}

			return false;
		}
		
		public override void ViewLayout(bool bResized)
		{
			// This check keeps ViewLayout from failing when it runs before the title bar has been
			// added.
			if(Controls.ContainsKey("TitleBarMid"))
			{
				(Controls["TitleBarMid"] as ViewImage).Sprite.width = 4096.0f;
			}
		}
		public override void EnterView()
		{
			// Clearing first means the tiles and title always reflect the static values at the
			// moment of entry.
			Panel.Clear ();
		
			AddControl("TitleBarMid", new ViewImage("TownUIAtlas1,top_bar_middle",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopCenter, new Vector3(0, 0, 1.1f)));
			AddControl("TitleBarUpperLeft", new ViewImage("TownUIAtlas1,top_bar_corner",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(0, 0, 1)));
			AddControl("TitleBarUpperRight", new ViewImage("TownUIAtlas1,top_bar_corner",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopRight, new Vector3(0, 0, 1)));
			(Controls["TitleBarUpperRight"] as ViewImage).Sprite.HFlip();
			
			// For example, this gives "Select your level 5 Farmer ability.".
			AddControl("TitleText", new ViewLabel("Select your level " + Level + " " + SelectedClass + " ability.", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector2(0, -20)));
			AddControl("ViewBackground", new ViewBackground("TownUIAtlas1,BackDark"));


			// Both tiles use the TopLeft anchor inside this panel, which is offset 50 right and
			// 140 down.
			AddControl("ClassPanel", new ViewPanel(ViewPanelScrolling.Horizontal));
			this["ClassPanel"].Anchor = ViewControlAnchor.TopLeft;
			this["ClassPanel"].Position = new Vector3(0, 0, 0);
			this["ClassPanel"].Offset = new Vector3(50, -140, 0);
			this["ClassPanel"].Width = 2000;
			this["ClassPanel"].Height = 400;
			this["ClassPanel"].AddChild("PickOptionA", new ClassAbilityTileControl(PickClassAbilityView.SelectedClass, PickClassAbilityView.Level, "A", ViewControlAnchor.TopLeft, new Vector3(0, 0, 0)));
			// Option B is placed 300 units below option A.
			this["ClassPanel"].AddChild("PickOptionB", new ClassAbilityTileControl(PickClassAbilityView.SelectedClass, PickClassAbilityView.Level, "B", ViewControlAnchor.TopLeft, new Vector3(0, -300, 0)));


			// Layout runs once all the children are added; ViewLayout then widens the title strip.
			Panel.InternalLayout();
			this.ViewLayout(false);
			
		}
	}
}
