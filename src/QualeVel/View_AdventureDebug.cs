/*
 * Debug menu shown over the dungeon. Each button sends a "Command-" string, which arrives in
 * OnCommand without the prefix. ViewLayout labels the compass button from the saved CompassSize
 * preference. OnCommand cycles that preference, rebuilds the Dungeon view and refreshes the
 * player's hearts.
 */
using System;
using UnityEngine;

namespace QualeVel
{
	internal class ViewAdventureDebug : View
	{
		public Actor Building;

		public override void CreateControls()
		{
			AddControl("Background", new ViewBackground("TownUIAtlas1,BackDark", 0f, 1f));
			AddControl("Console", new ViewGenericButton("Console", 400, 100, ViewControlAnchor.MidCenter, new Vector3(0f, 210f, 0f), "Command-Debug", string.Empty, true));
			AddControl("Regenerate Level", new ViewGenericButton("Regenerate Level", 400, 100, ViewControlAnchor.MidCenter, new Vector3(0f, 105f, 0f), "Command-Restart", string.Empty, true));
			AddControl("Flee", new ViewGenericButton("Flee", 400, 100, ViewControlAnchor.MidCenter, new Vector3(0f, 0f, 0f), "Command-Flee", string.Empty, true));
			AddControl("Close", new ViewGenericButton("Return to Game", 400, 100, ViewControlAnchor.MidCenter, new Vector3(0f, -105f, 0f), "Command-Back", string.Empty, true));
			AddControl("Class Unlock", new ViewGenericButton("Compass: Small", 300, 100, ViewControlAnchor.MidCenter, new Vector3(-350f, 0f, 0f), "Command-CompassSize", string.Empty, true));
		}

		public override void ViewLayout(bool bResized)
		{
			// The button text comes from the stored preference, read anew on each layout. Values
			// outside 0 to 5 leave the text unchanged.
			if (PlayerPrefs.GetInt("CompassSize", 0) == 0)
			{
				((ViewGenericButton)this["Class Unlock"]).Text = "Compass: Medium";
			}
			if (PlayerPrefs.GetInt("CompassSize", 0) == 1)
			{
				((ViewGenericButton)this["Class Unlock"]).Text = "Compass: Large";
			}
			if (PlayerPrefs.GetInt("CompassSize", 0) == 2)
			{
				((ViewGenericButton)this["Class Unlock"]).Text = "Compass: Small";
			}
			if (PlayerPrefs.GetInt("CompassSize", 0) == 3)
			{
				((ViewGenericButton)this["Class Unlock"]).Text = "Compass: PC Layout";
			}
			if (PlayerPrefs.GetInt("CompassSize", 0) == 4)
			{
				((ViewGenericButton)this["Class Unlock"]).Text = "Compass: No UI";
			}
			if (PlayerPrefs.GetInt("CompassSize", 0) == 5)
			{
				((ViewGenericButton)this["Class Unlock"]).Text = "Compass: Swipe";
			}
			base.ViewLayout(bResized);
		}

		public override void OnEnabled()
		{
			// Fleeing is blocked only in the "Tutorial1" dungeon.
			if (AdventureController.CurrentDungeon == "Tutorial1")
			{
				this["Flee"].Disable();
				return;
			}
			this["Flee"].Enable();
		}

		public override bool OnCommand(string Command)
		{
			// The setting steps 0, 1, 2, 3, 4 and then back to 0. For example, a stored 4 becomes
			// 5, fails the limit and is saved as 0. The Dungeon view is recreated so it is built
			// for the new size.
			if (Command == "CompassSize")
			{
				int num = PlayerPrefs.GetInt("CompassSize", 0);
				num++;
				if (num > 4)
				{
					num = 0;
				}
				PlayerPrefs.SetInt("CompassSize", num);
				ViewDungeon.CompassSize = num;
				ViewManager.Manager["Dungeon"].Recreate();
				base.InternalLayout(false);
				AdventureController.Controller.Player.GetPart<Parts.Combat>().UpdateHearts();
				return true;
			}
			if (Command == "Quit")
			{
				SteamManager.Quit();
				return true;
			}
			if (Command == "Debug")
			{
				DebugConsole.IsOpen = !DebugConsole.IsOpen;
				return true;
			}
			if (Command == "Restart")
			{
				AdventureController.Controller.Close("Adventure");
				return true;
			}
			if (Command == "Back")
			{
				base.Manager.SetView("Dungeon");
				return true;
			}
			// Commands not listed return false, including "Flee", which this method does not
			// handle.
			return false;
		}
	}
}
