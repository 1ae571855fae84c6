using System;
using UnityEngine;

namespace QualeVel
{
	class WorldmapView : View
	{
		public static string BackTo = "WorldMap";

		// In map order; each one is unlocked by winning the one before it, once the town tutorial has added its quest
		public static string[] Dungeons = new string[] { "Woods1", "Woods2", "Woods3", "Swamp1", "Swamp2", "Swamp3", "Hills1", "Hills2", "Hills3", "Ice1" };
		/// <summary>
		/// Must hold one entry per dungeon, in the same order as Dungeons. MarkerOffsets below
		/// follows the same rule.
		/// </summary>
		static int[] MinTutorial = new int[] { 3, 17, 24, 30, 39, 46, 52, 58, 63, 67 };
		static Vector3[] MarkerOffsets = new Vector3[]
		{
			new Vector3(-380, -250, -10),
			new Vector3(-260, -170, -10),
			new Vector3(-340, -50, -10),
			new Vector3(-160, -30, -10),
			new Vector3(-40, -130, -10),
			new Vector3(60, -20, -10),
			new Vector3(180, 30, -10),
			new Vector3(310, -40, -10),
			new Vector3(260, 120, -10),
			new Vector3(80, 230, -10)
		};

		public WorldmapView()
		{
		}

		public override void CreateControls()
		{
			float ButtonScale = 1.0f;
			if (Rules.IsSmallFormFactor())
			{
				ButtonScale = 1.5f;
			}

			AddControl("MapBackground", new ViewImage(AssetManager.GetMapSprite("worldmap_wide"), ViewControlAnchor.MidCenter, new Vector3(0, 0, 200), 1, false));
			(this["MapBackground"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().ppfScale = AssetManager.GetMapScale();
			this["MapBackground"].SetNoTweenSerious();

			for (int i = 0; i < Dungeons.Length; i++)
			{
				// The first dungeon has no predecessor.
				string Previous = i > 0 ? Dungeons[i - 1] : null;
				AddControl(Dungeons[i], new DungeonControl(Dungeons[i], Previous, MarkerOffsets[i], false, MinTutorial[i]));
			}

			AddControl("MapReturnButton", new ButtonControl("TownUIAtlas1,town", "TownUIAtlas1,town", ViewControlAnchor.BotRight, new Vector3(-10, 10, -20), "Command-Town", ButtonScale));
		}

		public override void EnterView()
		{
			BackTo = "WorldMap";

			// Also called directly by TownController to refresh the markers after a quest changes
			foreach (string Dungeon in Dungeons)
			{
				this[Dungeon].OnEnabled();
			}
			base.EnterView();
		}

		public override void AfterEnterView()
		{
			// A single column: the dungeons in map order, then the town button last.
			string[,] Grid = new string[Dungeons.Length + 1, 1];
			for (int i = 0; i < Dungeons.Length; i++)
			{
				Grid[i, 0] = Dungeons[i];
			}
			Grid[Dungeons.Length, 0] = "MapReturnButton";
			SetNavGrid(Grid);
			SelectDefault("Woods1");
		}

		public override void Update()
		{
			if (InputManager.GetInputDown("Accept") && CurrentlySelected != null && CurrentlySelected.SelectedCommand != null)
			{
				// "TapCommand{nopunch}-" is stripped first; otherwise "Command{nopunch}-" would
				// leave "Tap" in front.
				string Command = CurrentlySelected.SelectedCommand.Replace("TapCommand{nopunch}-", string.Empty).Replace("Command{nopunch}-", string.Empty).Replace("Command-", string.Empty);
				if (!OnCommand(Command))
				{
					// Commands this view does not handle go on to the controls.
					ControlOnCommand(Command);
				}
			}
		}

		public override bool OnCommand(string Command)
		{
			if (Command.StartsWith("SelectDungeon:"))
			{
				// "SelectDungeon:Woods1" yields "Woods1", which is also the key of that dungeon's
				// control.
				string Dungeon = Command.Split(':')[1];
				if (!(this[Dungeon] as DungeonControl).Unlocked)
				{
					// A locked dungeon only plays the fail sound and stays on the map.
					SoundManager.PlaySound("AbilityFail");
					return true;
				}
				DungeonDetailsView.Dungeon = Dungeon;
				Manager.SetView("DungeonDetails");
				return true;
			}

			if (Command == "Quests")
			{
				Manager.SetView("Quests");
				return true;
			}

			if (Command == "Town" || Command == "Back")
			{
				Manager.SetView("Town");
				return true;
			}

			return false;
		}
	}
}
