/*
 * The settings view has six toggle buttons on the left and five navigation buttons on the right.
 * Each button sends "Command-<name>", which reaches OnCommand as "<name>". Toggles write to
 * different stores: sound mute to SoundManager, gore and shake to gamestate ints, handedness
 * through Rules, and compass size and controller to PlayerPrefs. Labels are refreshed after every
 * toggle. Back or Resume returns by Mode to the dungeon or the town. Before returning to the
 * dungeon, its HUD is rebuilt if handedness or compass changed. Once MainMenu or Quit starts,
 * bClosing makes further commands do nothing.
 */
using UnityEngine;

namespace QualeVel
{
	// The settings menu, opened from the town and the dungeon. Mode is the scene part it returns to
	// ("MainMenu", "Town" or "Dungeon"); nothing sets it in the main-menu scene, so it starts there.
	class ViewSystem : View
	{
		public static string Mode = "MainMenu";

		/// <summary>
		/// Indexed by the CompassSize pref, in the order the Compass button cycles through.
		/// </summary>
		static readonly string[] CompassNames = { "medium", "large", "small", "pc layout", "no ui", "swipe" };

		bool bClosing;

		// Handedness and compass size are read when the dungeon's HUD is made: it is made again on resume.
		bool bDungeonLayoutChanged;

		public ViewSystem()
		{
		}

		public override void CreateControls()
		{
			AddControl("Background", new ViewBackground("Images/UI/bg_tile", 10, 1));
			AddControl("Title", new ViewLabel("Settings", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, -40, -1)));

			string[] Settings = { "Sound", "Hand", "Gore", "Shake", "Compass", "Controller" };
			for (int i = 0; i < Settings.Length; i++)
			{
				// Rows are 60 units apart: i = 0 sits at y 180 and i = 5 at y -120, level with the
				// right column.
				AddControl(Settings[i], new ViewGenericButton(string.Empty, 300, 50, ViewControlAnchor.MidCenter, new Vector3(-170, 180 - i * 60, -5), "Command-" + Settings[i]));
			}

			AddControl("Resume", new ViewGenericButton("resume", 300, 50, ViewControlAnchor.MidCenter, new Vector3(170, 180, -5), "Command-Resume"));
			AddControl("Bindings", new ViewGenericButton("controls", 300, 50, ViewControlAnchor.MidCenter, new Vector3(170, 120, -5), "Command-Bindings"));
			AddControl("Credits", new ViewGenericButton("credits", 300, 50, ViewControlAnchor.MidCenter, new Vector3(170, 60, -5), "Command-Credits"));
			AddControl("MainMenu", new ViewGenericButton("main menu", 300, 50, ViewControlAnchor.MidCenter, new Vector3(170, 0, -5), "Command-MainMenu"));
			AddControl("Quit", new ViewGenericButton("quit game", 300, 50, ViewControlAnchor.MidCenter, new Vector3(170, -60, -5), "Command-Quit"));

			UpdateLabels();
		}

		public override void EnterView()
		{
			// Cleared on every entry, so the view works again after a closing that did not leave
			// the scene.
			bClosing = false;
			UpdateLabels();
			base.EnterView();
		}

		public override void AfterEnterView()
		{
			// Each row pairs a toggle with the button beside it. The Controller row has no
			// right-hand neighbour.
			SetNavGrid(new string[,] {
				{ "Sound", "Resume" },
				{ "Hand", "Bindings" },
				{ "Gore", "Credits" },
				{ "Shake", "MainMenu" },
				{ "Compass", "Quit" },
				{ "Controller", null }
			});
			SelectDefault("Resume");
		}

		public override void Update()
		{
			// Accept or Wait runs the selected button's command with its prefix stripped, so
			// "Command-Sound" becomes "Sound".
			if (InputManager.GetInputDown("Accept") || InputManager.GetInputDown("Wait"))
			{
				if (CurrentlySelected == null || CurrentlySelected.SelectedCommand == null)
				{
					return;
				}
				OnCommand(CurrentlySelected.SelectedCommand.Replace("Command-", string.Empty));
			}
		}

		void UpdateLabels()
		{
			(this["Sound"] as ViewGenericButton).Text = SoundManager.GlobalSoundMute ? "sound: off" : "sound: on";
			(this["Hand"] as ViewGenericButton).Text = "hand: " + Rules.GetHandedness().ToLower();
			(this["Gore"] as ViewGenericButton).Text = Rules.GetGamestateInt("Gore", 1) == 0 ? "gore: off" : "gore: on";
			(this["Shake"] as ViewGenericButton).Text = Rules.GetGamestateInt("EnableShake", 1) == 0 ? "shake: off" : "shake: on";
			(this["Compass"] as ViewGenericButton).Text = "compass: " + CompassNames[Mathf.Clamp(PlayerPrefs.GetInt("CompassSize", 0), 0, CompassNames.Length - 1)];
			(this["Controller"] as ViewGenericButton).Text = PlayerPrefs.GetInt("DisableController", 0) == 1 ? "controller: off" : "controller: on";
		}

		static void Toggle(string _GamestateKey)
		{
			// A missing key counts as 1, so the first toggle of a new setting writes 0 (off).
			Rules.SetGamestateInt(_GamestateKey, Rules.GetGamestateInt(_GamestateKey, 1) == 0 ? 1 : 0);
		}

		public override bool OnCommand(string Command)
		{
			// Ignores every command once leaving for the main menu or quitting has begun.
			if (bClosing)
			{
				return true;
			}

			if (Command == "Back" || Command == "Resume")
			{
				if (Mode == "Dungeon" && bDungeonLayoutChanged)
				{
					bDungeonLayoutChanged = false;
					Manager["Dungeon"].Recreate();
					// Hearts are redrawn after the HUD is recreated, so the new HUD shows the
					// current health.
					AdventureController.Controller.Player.GetPart<Parts.Combat>().UpdateHearts();
				}
				// Any Mode other than "Dungeon", including "MainMenu", returns to the town view.
				Manager.SetView(Mode == "Dungeon" ? "Dungeon" : "Town");
				return true;
			}
			if (Command == "Sound")
			{
				SoundManager.GlobalSoundMute = !SoundManager.GlobalSoundMute;
			}
			else if (Command == "Hand")
			{
				Rules.SetHandedness(Rules.GetHandedness() == "Left" ? "Right" : "Left");
				bDungeonLayoutChanged = true;
			}
			else if (Command == "Gore")
			{
				Toggle("Gore");
			}
			else if (Command == "Shake")
			{
				Toggle("EnableShake");
			}
			else if (Command == "Compass")
			{
				// Cycles 0 to 5 and wraps, so "swipe" (5) is followed by "medium" (0).
				PlayerPrefs.SetInt("CompassSize", (PlayerPrefs.GetInt("CompassSize", 0) + 1) % CompassNames.Length);
				bDungeonLayoutChanged = true;
			}
			else if (Command == "Controller")
			{
				PlayerPrefs.SetInt("DisableController", PlayerPrefs.GetInt("DisableController", 0) == 1 ? 0 : 1);
			}
			else if (Command == "Bindings")
			{
				Manager.SetView("Bindings");
				return true;
			}
			else if (Command == "Credits")
			{
				// The town registers no credits view of its own.
				if (!Manager.HasView("Credits"))
				{
					Manager.AddView("Credits", 40, new CreditsView()).InternalLayout(true);
				}
				Manager.SetView("Credits");
				return true;
			}
			else if (Command == "MainMenu")
			{
				bClosing = true;
				if (Mode == "Dungeon")
				{
					// Mode is reset so that the next settings visit in the main-menu scene starts
					// from there.
					Mode = "MainMenu";
					AdventureController.Controller.Close("MainMenu");
				}
				else
				{
					// Prefs are flushed before the curtains close. The unload and scene load wait
					// in the callback until the curtains have closed.
					Rules.FlushPrefs();
					ViewEffects.CloseCurtains(() =>
					{
						Mode = "MainMenu";
						TownController.Instance.Unload();
						Application.LoadLevel("MainMenu");
					});
				}
				return true;
			}
			else if (Command == "Quit")
			{
				bClosing = true;
				SteamManager.Quit();
				return true;
			}
			else
			{
				// An unknown command returns false and skips the label refresh.
				return false;
			}

			// Reached only by the toggle branches, which stay in this view and need their labels
			// redrawn.
			UpdateLabels();
			return true;
		}
	}
}
