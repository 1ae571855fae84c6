using System;
using UnityEngine;

namespace QualeVel
{
	/// <summary>
	/// Details page for the dungeon in the static Dungeon field. It shows difficulty buttons,
	/// per-class status and the achievements tied to that dungeon.
	/// </summary>
	class DungeonDetailsView : View
	{
		/// <summary>
		/// Set before the view is entered. A Dungeon + "_Easy" entry must exist for the title.
		/// </summary>
		public static string Dungeon = "Woods1";

		static string[] Classes = new string[] { "Farmer", "Warrior", "Archer", "Thief", "Vampire", "Wizard" };
		/// <summary>
		/// Difficulties and DifficultyNames are parallel by index. The "Easy" key is shown as
		/// "Normal".
		/// </summary>
		static string[] Difficulties = new string[] { "Easy", "Hard", "Savage" };
		static string[] DifficultyNames = new string[] { "Normal", "Hard", "Savage" };

		public DungeonDetailsView()
		{
		}

		public override void CreateControls()
		{
		}

		public override void EnterView()
		{
			Panel.Clear();

			AddControl("MapBackground", new ViewImage(AssetManager.GetMapSprite("worldmap_wide"), ViewControlAnchor.MidCenter, new Vector3(0, 0, 200), 1, false));
			(this["MapBackground"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().ppfScale = AssetManager.GetMapScale();
			AddControl("ViewBackground", new ViewBackground("TownUIAtlas1,BackDark"));

			AddControl("TitleBarMid", new ViewImage("TownUIAtlas1,top_bar_middle", exPlane.Anchor.MidCenter, ViewControlAnchor.TopCenter, new Vector3(0, 0, 1.1f)));
			AddControl("TitleBarUpperLeft", new ViewImage("TownUIAtlas1,top_bar_corner", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(0, 0, 1)));
			AddControl("TitleBarUpperRight", new ViewImage("TownUIAtlas1,top_bar_corner", exPlane.Anchor.MidCenter, ViewControlAnchor.TopRight, new Vector3(0, 0, 1)));
			(Controls["TitleBarUpperRight"] as ViewImage).Sprite.HFlip();

			AddControl("TitleText", new ViewLabel(DungeonFactory.Factory.Dungeons[Dungeon + "_Easy"].Title, ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, -20, -1)));
			AddControl("BackButton", new ButtonControl("TownUIAtlas1,BackButton", ViewControlAnchor.TopLeft, new Vector3(20, -20, -1), "Command-Back"));

			for (int i = 0; i < Difficulties.Length; i++)
			{
				// Buttons stack downward at y = 130, 10 and -110.
				AddControl("Difficulty:" + Difficulties[i], new ViewGenericButton(DifficultyNames[i], 240, 90, ViewControlAnchor.MidRight, new Vector3(-40, 130 - 120 * i, -10), "Command-Difficulty:" + Difficulties[i]));
			}

			for (int i = 0; i < Classes.Length; i++)
			{
				// The six classes are spaced 130 apart and centred: i = 0 gives x = -325, i = 5
				// gives x = 325.
				AddControl("Class:" + Classes[i], new DungeonClassStatusControl(Dungeon, Classes[i], new Vector3((i - 2.5f) * 130, 40, -10)));
				(this["Class:" + Classes[i]] as DungeonClassStatusControl).Enter();
			}

			AddControl("AchivementTitle", new ViewLabel("Achievements", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(60, -110, -10)));
			// Achievements stack downward, each one placed 10 below the previous one's height.
			float Y = -160;
			foreach (AchivementInfo Info in AchivementManager.Achivements)
			{
				if (IsForThisDungeon(Info))
				{
					ViewControl Control = AddControl("Achivement:" + Info.ID, new AchivementControl(Info, ViewControlAnchor.TopLeft, new Vector3(60, Y, -10)));
					Y -= Control.Height + 10;
				}
			}

			Panel.InternalLayout();
		}

		// Achievement tests name a dungeon key such as "Woods1_Easy" after the first ':'
		static bool IsForThisDungeon(AchivementInfo Info)
		{
			if (string.IsNullOrEmpty(Info.Test) || !Info.Test.Contains(":"))
			{
				return false;
			}
			// "Win:Woods1_Easy,2" yields "Woods1_Easy", which matches. The trailing "_" keeps
			// "Woods1" from matching a "Woods10_" key.
			return Info.Test.Split(':')[1].Split(',')[0].StartsWith(Dungeon + "_");
		}

		public override void AfterEnterView()
		{
			SetNavGrid(new string[,] {
				{ "Difficulty:Easy" },
				{ "Difficulty:Hard" },
				{ "Difficulty:Savage" },
			});
			SelectDefault("Difficulty:Easy");
		}

		public override void Update()
		{
			if (InputManager.GetInputDown("Accept") && CurrentlySelected != null && CurrentlySelected.SelectedCommand != null)
			{
				// Strips the "Command-" prefix so button commands match the IDs in OnCommand.
				OnCommand(CurrentlySelected.SelectedCommand.Replace("Command-", string.Empty));
			}
		}

		public override bool OnCommand(string Command)
		{
			if (Command.StartsWith("Difficulty:"))
			{
				// "Difficulty:Hard" on Woods1 stores "Woods1_Hard".
				PickEquipmentView.Dungeon = Dungeon + "_" + Command.Split(':')[1];
				Manager.SetView("PickClass");
				return true;
			}

			// A class icon starts a normal run with that class straight away
			if (Command.StartsWith("ClickClass:"))
			{
				string Class = Command.Split(':')[1];
				// A locked class is ignored, but the command still counts as handled.
				if (ClassManager.IsClassUnlocked(Class))
				{
					PickEquipmentView.Dungeon = Dungeon + "_Easy";
					Manager["PickClass"].OnCommand("PickClass:" + Class);
				}
				return true;
			}

			if (Command == "Back")
			{
				Manager.SetView("WorldMap");
				return true;
			}

			return false;
		}
	}
}
