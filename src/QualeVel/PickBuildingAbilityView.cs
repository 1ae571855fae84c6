/*
 * Shows a choice between ability options A and B for the building and level held in static fields.
 * EnterView clears the panel and rebuilds the title bar, background and a panel holding two
 * BuildingAbilityTileControl tiles. Picking a tile reaches OnCommand, which records the option
 * through BuildingManager.SetSelectedAbility and then returns to the Town view.
 */
namespace QualeVel
{
	using UnityEngine;

	class PickBuildingAbilityView : View
	{
		/// <summary>
		/// These are static, so they outlive the view instance; the defaults apply if nothing has
		/// set them before EnterView runs.
		/// </summary>
		public static string SelectedBuilding = "Farmer";
		public static int Level = 5;
		
		public PickBuildingAbilityView() : base()
		{
		}
		

		public override bool OnCommand(string Command)
		{
			// This matches the tile's command "Command-SelectOptionA" without its prefix.
			if (Command == "SelectOptionA")
			{
				BuildingManager.SetSelectedAbility(PickBuildingAbilityView.SelectedBuilding, PickBuildingAbilityView.Level, "A");
				ViewManager.Manager.SetView("Town");
				// Every branch of this method returns false, including the handled ones.
				return false;
			}
			else if (Command == "SelectOptionB")
			{
				BuildingManager.SetSelectedAbility(PickBuildingAbilityView.SelectedBuilding, PickBuildingAbilityView.Level, "B");
				ViewManager.Manager.SetView("Town");
				return false;
			}

			return false;
		}
		
		public override void ViewLayout(bool bResized)
		{
			// The guard keeps ViewLayout from looking up a title bar that EnterView has not yet
			// added.
			if(Controls.ContainsKey("TitleBarMid"))
			{
				(Controls["TitleBarMid"] as ViewImage).Sprite.width = 4096.0f;
			}
		}
		public override void EnterView()
		{
			// The panel is cleared first, so each entry rebuilds the tiles and title from the
			// current SelectedBuilding and Level.
			Panel.Clear ();
		
			// A z of 1.1 places the middle strip just behind the two corner pieces at z 1.
			AddControl("TitleBarMid", new ViewImage("TownUIAtlas1,top_bar_middle",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopCenter, new Vector3(0, 0, 1.1f)));
			AddControl("TitleBarUpperLeft", new ViewImage("TownUIAtlas1,top_bar_corner",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(0, 0, 1)));
			AddControl("TitleBarUpperRight", new ViewImage("TownUIAtlas1,top_bar_corner",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopRight, new Vector3(0, 0, 1)));
			(Controls["TitleBarUpperRight"] as ViewImage).Sprite.HFlip();
			
			// The title is composed on entry, for example "Select your level 5 Farmer ability.".
			AddControl("TitleText", new ViewLabel("Select your level " + Level + " " + SelectedBuilding + " ability.", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector2(0, -20)));
			AddControl("ViewBackground", new ViewBackground("TownUIAtlas1,BackDark"));


			AddControl("BuildingPanel", new ViewPanel(ViewPanelScrolling.Horizontal));
			this["BuildingPanel"].Anchor = ViewControlAnchor.TopLeft;
			this["BuildingPanel"].Position = new Vector3(0, 0, 0);
			this["BuildingPanel"].Offset = new Vector3(50, -140, 0);
			this["BuildingPanel"].Width = 2000;
			this["BuildingPanel"].Height = 400;
			this["BuildingPanel"].AddChild("PickOptionA", new BuildingAbilityTileControl(PickBuildingAbilityView.SelectedBuilding, PickBuildingAbilityView.Level, "A", ViewControlAnchor.TopLeft, new Vector3(0, 0, 0)));
			// Option B sits 300 units below option A, and each tile is 100 high.
			this["BuildingPanel"].AddChild("PickOptionB", new BuildingAbilityTileControl(PickBuildingAbilityView.SelectedBuilding, PickBuildingAbilityView.Level, "B", ViewControlAnchor.TopLeft, new Vector3(0, -300, 0)));


			// Layout runs after all controls exist, and then ViewLayout stretches the title strip
			// to 4096 wide.
			Panel.InternalLayout();
			this.ViewLayout(false);
			
		}
	}
}
