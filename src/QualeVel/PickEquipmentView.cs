/*
 * Lets the player pick the gear to take into a dungeon before starting an adventure.
 * CreateControls adds the fixed chrome, the panel and the adventure button. EnterView fills the
 * panel with four ItemWheelControl wheels (weapon, armor, accessory, consumable) filtered by
 * PickClassView.SelectedClass and sets up a navigation grid; LeaveView clears them again. Swipes,
 * UI directions and the Back, Accept and Wait inputs are routed to the wheels or to OnCommand.
 * Adventure commands go to TownController, and Back opens DungeonDetails. The static fields are
 * shared with PickClassView, which writes Weapon and Armor and reads Dungeon.
 */
namespace QualeVel
{
	using UnityEngine;
	using System;

	class PickEquipmentView : View
	{

		
		/// <summary>
		/// These defaults equal the Farmer starting gear that PickClassView assigns.
		/// </summary>
		public static string Weapon = "Pitchfork";
		public static string Armor = "FarmerArmor1";
		/// <summary>
		/// An empty value means no item, and EnterView resets Accessory to empty if the item is not
		/// held.
		/// </summary>
		public static string Accessory = "";
		public static string Consumable = "";
		
		/// <summary>
		/// The part before '_' names the dungeon and the part after names its difficulty, as
		/// PickClassView reads it.
		/// </summary>
		public static string Dungeon = "Woods3_Easy";
		
		public PickEquipmentView() : base()
		{
		}

		public override void CreateControls ()
		{
			// These offsets stay zero except on a small form factor, where they become 50, 12 and
			// 21.
			float MidLoweringHack = 0f;
			float BottomLoweringHack = 0f;
			float BottomLoweringHack2 = 0f;

			if (Rules.IsSmallFormFactor())
			{
				MidLoweringHack = 50f;
				BottomLoweringHack2 = 21;
				BottomLoweringHack = 12;
			}

			AddControl("MapBackground", new ViewBackground(AssetManager.GetMapSprite("worldmap_wide"), 996 - 31f));
			
			AddControl("TitleBarMid", new ViewImage("TownUIAtlas1,top_bar_middle",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopCenter, new Vector3(0, MidLoweringHack, 1.1f)));
			AddControl("TitleBarUpperLeft", new ViewImage("TownUIAtlas1,top_bar_corner",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(0, MidLoweringHack, 1)));
			AddControl("TitleBarUpperRight", new ViewImage("TownUIAtlas1,top_bar_corner",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopRight, new Vector3(0, MidLoweringHack, 1)));
			(Controls["TitleBarUpperRight"] as ViewImage).Sprite.HFlip();
			
			// On a small form factor the title's y becomes -20 + 12 = -8, and a z of -650 keeps it
			// in front.
			AddControl("TitleText", new ViewLabel("Select Equipment", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, -20 + BottomLoweringHack, -650f)));
			(this["TitleText"] as ViewLabel).SetBrown();
			AddControl("ViewBackground", new ViewBackground("TownUIAtlas1,BackDark", 991 - 31f));

			AddControl("BackButton", new ButtonControl("TownUIAtlas1,BackButton", ViewControlAnchor.TopLeft, new Vector3(20, -20 + (BottomLoweringHack2), -650f), "Command-Back"));
			
			// The orthographic size is half the camera's view height, so doubling it gives the
			// full height; the width then scales by the aspect ratio, for example 768 * 1024 / 768
			// = 1024.
			float orthoSize = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize * 2;
            float orthoWidth = orthoSize * Screen.width / Screen.height;
			
			// The panel does not scroll, although a snap and a maximum are still set on it.
			AddControl("ClassPanel", new ViewPanel(ViewPanelScrolling.Neither));
			(Controls["ClassPanel"] as ViewPanel).ScrollSnapX = 16;
			(Controls["ClassPanel"] as ViewPanel).ScrollMax = 4096;
			Controls["ClassPanel"].Anchor = ViewControlAnchor.TopLeft;
			Controls["ClassPanel"].Position = new Vector3(0, 0, 0);
			Controls["ClassPanel"].Offset = new Vector3(0, 0, 0);
			// The panel spans the full visible width so the wheels can be placed around its
			// center.
			Controls["ClassPanel"].Width = orthoWidth;
			Controls["ClassPanel"].Height = 400;

			AddControl("AdventureButton", new ViewGenericButton("Begin Adventure!", 400, 100, ViewControlAnchor.BotCenter, new Vector3(0, 40, -650f), "Command-Adventure"));

		}

		public override void AfterEnterView()
		{
			// The adventure button is selected by default each time the view is entered.
			SelectDefault("AdventureButton");
		}

		public override void OnSwipe(string Command, FingerGestures.SwipeDirection direction, float velocity)
		{
			// Each swipe is forwarded with the same command and direction to all four wheels.
			Debug.Log("Swiping " + Command + " in " + direction);
			(Controls["ClassPanel"]["PickWeapon"] as ItemWheelControl).OnSwipe(Command, direction, velocity);
			(Controls["ClassPanel"]["PickArmor"] as ItemWheelControl).OnSwipe(Command, direction, velocity);
			(Controls["ClassPanel"]["PickAccessory"] as ItemWheelControl).OnSwipe(Command, direction, velocity);
			(Controls["ClassPanel"]["PickItem"] as ItemWheelControl).OnSwipe(Command, direction, velocity);
		}
		public override bool OnUINavigate(string Dir)
		{
			// North from grid column 1 jumps to the back button.
			if (Dir == "North" && GridX == 1)
			{
				Select("BackButton", true);
				return true;
			}

			if (Dir == "North" && GridX == 2)
			{
				// Integer division rounds GridY down to an even row, for example 5 gives 4.
				int NewGridY = (GridY / 2) * 2;

				Select(NavGrid[1, NewGridY], true);
				return true;
			}

			// South from column 2 goes to the adventure button.
			if (Dir == "South" && GridX == 2)
			{
				Select("AdventureButton", true);
				return true;
			}

			return false;

		}

		public override void Update()
		{
			// Back is handled through OnCommand and returns at once, so Accept is not checked in
			// the same frame.
			if (InputManager.GetInputDown("Back"))
			{
				OnCommand("Back");
				return;
			}
			if (InputManager.GetInputDown("Accept") || InputManager.GetInputDown("Wait"))
			{
				// With nothing selected, Accept and Wait do nothing.
				if (CurrentlySelected == null)
					return;

				// A selected control with a parent sends its command to the parent first with the
				// prefix stripped, for example "Command-Back" becomes "Back". If it has no
				// command, the method returns before the InfoCommand step.
				if (CurrentlySelected.Parent != null)
				{
					if (CurrentlySelected.SelectedCommand == null)
						return;

					CurrentlySelected.Parent.OnCommand(CurrentlySelected.SelectedCommand.Replace("Command-", "").Replace("Command{nopunch}-", ""));
				}

				if (CurrentlySelected.SelectedCommand != null)
				{
					// The view also handles the same stripped command, so both the parent and the
					// view can act on it.
					OnCommand(CurrentlySelected.SelectedCommand.Replace("Command-", "").Replace("Command{nopunch}-", ""));
				}

				if (CurrentlySelected.InfoCommand != null)
				{
					// The InfoCommand has three possible prefixes stripped and goes to the
					// selected control itself.
					CurrentlySelected.OnCommand(CurrentlySelected.InfoCommand.Replace("TapCommand{nopunch}-", "").Replace("Command-", "").Replace("Command{nopunch}-", ""));
				}
			}
		}

		/// <summary>
		/// This reads TitleBarMid with no check, relying on CreateControls having added it.
		/// </summary>
		public override void ViewLayout(bool bResized)
		{
			(Controls["TitleBarMid"] as ViewImage).Sprite.width = 4096.0f;
		}

		public override void LeaveView()
		{
			// Clearing on leave matches EnterView, which re-adds the wheels under the same names.
			Controls["ClassPanel"].Clear();
		}

		public override void EnterView()
		{
			Controls["ClassPanel"].Clear();

			// A remembered accessory that the player no longer holds is dropped.
			if (!string.IsNullOrEmpty(Accessory) && !Rules.HasItem(Accessory))
			{
				Accessory = "";
			}

			// The scale is 1.25 on a small form factor, but 1.1 when the screen is also no wider
			// than 1.45 to 1, for example 4:3 at 1.33.
			float scale = 1f;
			if (Rules.IsSmallFormFactor())
			{
				scale = 1.25f;
			}
			if (Rules.IsSmallFormFactor() && (float) Screen.width / Screen.height <= 1.45f)
			{
				scale = 1.1f;
			}

			// At scale 1 the offset is 115, which places the wheels at x -345, -115, 115 and 345.
			float BaseItemWheelOffset = 115f * scale;
			// The fourth arguments 0, 2, 4 and 6 equal the rows that each wheel's ScrollUp entry
			// uses in the navigation grid below.
			Controls["ClassPanel"].AddChild("PickWeapon", new ItemWheelControl(ViewControlAnchor.MidCenter, new Vector3(-BaseItemWheelOffset * (2 + 1), -180, 1550), 0, scale));
			Controls["ClassPanel"].AddChild("PickArmor", new ItemWheelControl(ViewControlAnchor.MidCenter, new Vector3(-BaseItemWheelOffset * 1, -180, 1550), 2, scale));
			Controls["ClassPanel"].AddChild("PickAccessory", new ItemWheelControl(ViewControlAnchor.MidCenter, new Vector3(BaseItemWheelOffset * 1, -180, 1550), 4, scale));
			Controls["ClassPanel"].AddChild("PickItem", new ItemWheelControl(ViewControlAnchor.MidCenter, new Vector3(BaseItemWheelOffset * (2 + 1), -180, 1550), 6, scale));

			(Controls["ClassPanel"]["PickWeapon"] as ItemWheelControl).SetFilters("Weapon", PickClassView.SelectedClass);
			(Controls["ClassPanel"]["PickArmor"] as ItemWheelControl).SetFilters("Armor", PickClassView.SelectedClass);
			(Controls["ClassPanel"]["PickAccessory"] as ItemWheelControl).SetFilters("Accessory", PickClassView.SelectedClass);
			(Controls["ClassPanel"]["PickItem"] as ItemWheelControl).SetFilters("Consumable", PickClassView.SelectedClass);

			// The grid is 4 columns by 8 rows: column 0 holds back, column 2 holds a ScrollUp and
			// ScrollDown pair per wheel, and column 3 holds adventure; all other cells stay null.
			string[,] NG = new string[4, 8];
			NG[0, 0] = "BackButton";
			NG[2, 0] = "ClassPanel,PickWeapon,ScrollUp";
			NG[2, 1] = "ClassPanel,PickWeapon,ScrollDown";
			NG[2, 2] = "ClassPanel,PickArmor,ScrollUp";
			NG[2, 3] = "ClassPanel,PickArmor,ScrollDown";
			NG[2, 4] = "ClassPanel,PickAccessory,ScrollUp";
			NG[2, 5] = "ClassPanel,PickAccessory,ScrollDown";
			NG[2, 6] = "ClassPanel,PickItem,ScrollUp";
			NG[2, 7] = "ClassPanel,PickItem,ScrollDown";
			NG[3, 0] = "AdventureButton";
			// The grid is set before the wheels call UpdateGrid.
			SetNavGrid(NG);

			(Controls["ClassPanel"]["PickWeapon"] as ItemWheelControl).UpdateGrid();
			(Controls["ClassPanel"]["PickArmor"] as ItemWheelControl).UpdateGrid();
			(Controls["ClassPanel"]["PickAccessory"] as ItemWheelControl).UpdateGrid();
			(Controls["ClassPanel"]["PickItem"] as ItemWheelControl).UpdateGrid();

			// The base entry runs only after the wheels and the grid exist, and the layout is done
			// after it.
			base.EnterView();
			
			InternalLayout(false);
		}

		public override bool OnCommand(string Command)
		{
			// Any command containing "Adventure" is passed on to TownController.
			if (Command.Contains("Adventure"))
			{
				TownController.Instance.OnCommand(Command);
				return true;
			}
			
			
			if (Command == "Back")
			{
				// Back returns to the dungeon details view, not to the class picker.
				Manager.SetView("DungeonDetails");
				return true;
			}
			
			return false;
		}
		
		
	
	}
}
