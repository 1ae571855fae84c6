/*
 * Plays the first dungeon as a new player would, with a scripted player that starts a game from
 * the main menu and picks each next command from the current view and the tutorial stage. Helpers
 * start the game, step frames until the hero may act, and turn a map cell into a screen tap. The
 * main test records every stage and chat it meets on the way to the town and checks them. Two
 * shorter tests check that waiting is refused early in the tutorial and that dying and trying
 * again starts the tutorial over.
 */
using System.Collections.Generic;
using QualeVel;
using QualeVel.Parts;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TutorialTests
	{
		static AdventureController Controller
		{
			get { return AdventureController.Controller; }
		}

		/// <summary>
		/// Reads the tutorial part off the current player; it fails while there is no controller or
		/// player, so callers wait for those first.
		/// </summary>
		static Tutorial1Manager Manager
		{
			get { return Controller.Player.GetPart<Tutorial1Manager>(); }
		}

		// A new game from the main menu (slot 1, normal), run until the tutorial floor is up; its intro is playing.
		static Session NewGame()
		{
			Session s = new Session();
			s.Run("tapat 500 500", "tap b2", "tap b1", "tap b2");
			// Steps up to 900 frames until the Adventure scene has a started controller; if that
			// never happens the session is returned anyway, and the caller's checks fail.
			for (int i = 0; i < 900 && (s.Game.Scene != "Adventure" || Controller == null || !Controller.bStarted); i++)
			{
				s.Game.RunFrames(1);
			}
			return s;
		}

		// Runs frames until the hero may act again in the current view (or the scene changes), at most _Max.
		static void Settle(Session s, int _Max = 90)
		{
			// Stops early when the scene changes or the controller is gone; otherwise it waits for
			// the player's turn, permission to act and an empty item queue.
			for (int i = 0; i < _Max && s.Game.Scene == "Adventure" && Controller != null && !(Controller.IsPlayerTurn() && Controller.Player.AllowedToAct() && Controller.ItemQueue.Count == 0); i++)
			{
				s.Game.RunFrames(1);
			}
			// Two more frames always run, even once the hero is ready.
			s.Game.RunFrames(2);
		}

		// The screen point of a map cell, as "tapat" takes it.
		static string TapAt(Cell _Cell)
		{
			Vector3 P = Controller.MapCamera.WorldToScreenPoint(_Cell.Center);
			// The screen coordinates are cut down to whole numbers for the tapat command.
			return "tapat " + (int)P.x + " " + (int)P.y;
		}

		// What a player does at each stage: skip the chats, look where the arrows point, take the level-up, the chest's
		// pitchfork and a look at the equipment, throw the hook when told, wait when told, and otherwise walk east.
		static string NextTap(Session s)
		{
			ViewDungeon Dungeon = Controller.Views["Dungeon"] as ViewDungeon;
			// Views that cover the dungeon are handled first, whatever the stage, since while one
			// is open the dungeon commands cannot be used.
			switch (s.View)
			{
				case "Chat": return "tap Skip";
				case "LevelUp": return "tap Pick0";
				case "PickGear": return "tap UseNew";
				case "Inventory": return "tap Back";
				case "Blank": return "frames 10";
			}
			switch (Manager.Stage)
			{
				// The look command is selected first, and a second step taps the sheep's cell.
				case Tutorial1Stage.LookingGlass2: return Dungeon.bTapLooking ? TapAt(Manager.Sheep.CurrentCell) : "tap CommandLook";
				case Tutorial1Stage.LookingGlass3: return "tap CommandLook";
				case Tutorial1Stage.WaitForLevelUp: return Controller.UpgradePoints > 0 ? "tap LevelUp" : "frames 10";
				case Tutorial1Stage.LookingGlass2_2: return Dungeon.bTapLooking ? "tap Ability_FarmerHook" : "tap CommandLook";
				case Tutorial1Stage.LookingGlass2_3: return "tap CommandLook";
				case Tutorial1Stage.WaitForChest: return Manager.TutorialChest.GetPart<Chest>().Opened ? "frames 10" : "tap CommandMoveE";
				case Tutorial1Stage.WaitForEq: return "tap Inventory";
				// The hook is selected first; once it is selected the next move east uses it.
				case Tutorial1Stage.KillSlime4: return Controller.PlayerClass.AbilitiesByCommand["FarmerHook"].IsSelected ? "tap CommandMoveE" : "tap Ability_FarmerHook";
				case Tutorial1Stage.Wait: return "tap CommandWait";
			}
			return "tap CommandMoveE";
		}

		[Fact]
		public void NewGamePlaysThroughTheTutorialToTheTown()
		{
			using (Session s = NewGame())
			{
				// The intro lines hold the Blank view; F1 skips them to the first chat.
				s.Run("frames 20");
				Assert.Equal("Blank", s.View);
				Assert.Equal(Tutorial1Stage.Start, Manager.Stage);
				Assert.True(Controller.Views["Dungeon"]["ArrowN1"].bHidden);
				s.Run("key F1", "frames 5");
				Assert.Equal("Chat", s.View);
				Assert.Equal("Tutorial1", (ViewManager.Manager["Chat"] as ViewChat).ChatID);

				List<Tutorial1Stage> Stages = new List<Tutorial1Stage>();
				List<string> Chats = new List<string>();
				// Up to 150 commands; the loop ends when the scene leaves Adventure, which happens
				// on arrival in town.
				for (int i = 0; i < 150 && s.Game.Scene == "Adventure"; i++)
				{
					// Only frames run while the controller, the player or its tutorial part is
					// missing, for example while a level loads.
					if (Controller == null || !Controller.bStarted || Controller.Player.GetPart<Tutorial1Manager>() == null)
					{
						s.Game.RunFrames(1);
						continue;
					}
					// Each stage is stored once, in the order it is first met.
					if (!Stages.Contains(Manager.Stage))
					{
						Stages.Add(Manager.Stage);
					}
					if (s.View == "Chat")
					{
						Chats.Add((ViewManager.Manager["Chat"] as ViewChat).ChatID);
					}
					// The stage and view are kept in the text so a failed tap names them; only the
					// part before " at " is run.
					string Tap = NextTap(s) + " at " + Manager.Stage + " in " + s.View;
					Assert.True(s.Run(Tap.Substring(0, Tap.IndexOf(" at "))) == "", Tap);
					Settle(s);
				}
				Assert.Equal("Town", s.Game.Scene);
				// Up to 600 frames are allowed for the town to finish starting.
				for (int i = 0; i < 600 && !TownController.Instance.bStarted; i++)
				{
					s.Game.RunFrames(1);
				}
				s.Run("frames 5");

				// Every stage in order, the chest's pitchfork kept, and the town story begins.
				for (int i = 1; i < Stages.Count; i++)
				{
					// Stages are stored in the order first met, so this checks that each one was
					// first reached in the order of its enum values.
					Assert.True(Stages[i - 1] < Stages[i], Stages[i - 1] + " before " + Stages[i]);
				}
				foreach (Tutorial1Stage Lesson in new[] { Tutorial1Stage.LookingGlass2, Tutorial1Stage.WaitForLevelUp, Tutorial1Stage.LookingGlass2_2, Tutorial1Stage.WaitForChest, Tutorial1Stage.WaitForEq, Tutorial1Stage.KillSlime4, Tutorial1Stage.KillSlime5, Tutorial1Stage.Wait, Tutorial1Stage.Stage4a })
				{
					Assert.Contains(Lesson, Stages);
				}
				foreach (string Chat in new[] { "Tutorial1", "Tutorial1_1", "Tutorial1_1a", "Tutorial1_2", "Tutorial1_3", "Tutorial1_3b", "Tutorial1_4", "Tutorial1_4b", "Tutorial1_5a", "Tutorial1_5aii", "Tutorial1_5" })
				{
					Assert.Contains(Chat, Chats);
				}
				// The chat variant depends on whether hotkeys are on.
				Assert.Contains(InputManager.bHotkeys ? "Tutorial1_4b3" : "Tutorial1_4b3Mobile", Chats);
				Assert.True(Rules.HasItem("Pitchfork_Flaming"));
				Assert.Equal("Chat", s.View);
				Assert.Equal("Quest0-0", (ViewManager.Manager["Chat"] as ViewChat).ChatID);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void WaitIsRefusedUntilTheWaitLesson()
		{
			using (Session s = NewGame())
			{
				// F1 and two chat skips bring the tutorial to the first looking lesson.
				s.Run("key F1", "frames 5", "tap Skip", "frames 5", "tap Skip", "frames 5");
				Assert.Equal(Tutorial1Stage.LookingGlass2, Manager.Stage);
				Cell Before = Controller.Player.CurrentCell;
				s.Run("tap CommandWait", "frames 5");
				// The wait tap is refused: the player did not act, it is still its turn, and it is
				// on the same cell.
				Assert.False(Controller.Player.pPhysics.bActed);
				Assert.True(Controller.IsPlayerTurn());
				Assert.Same(Before, Controller.Player.CurrentCell);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TryAgainAfterDyingRestartsTheTutorial()
		{
			using (Session s = NewGame())
			{
				s.Run("key F1", "frames 5", "tap Skip", "frames 5");
				// Health set to 0 kills the hero, and the dungeon then ends on DungeonComplete.
				Controller.Player.GetPart<Combat>().Health = 0;
				for (int i = 0; i < 600 && s.View != "DungeonComplete"; i++)
				{
					s.Game.RunFrames(1);
				}
				Assert.Equal("DungeonComplete", s.View);
				s.Run("tap TryAgain");
				// The old controller is kept so the loop waits for a new, started controller and
				// not the one left over from the dead run.
				AdventureController Old = Controller;
				for (int i = 0; i < 900 && (Controller == null || Controller == Old || !Controller.bStarted); i++)
				{
					s.Game.RunFrames(1);
				}
				Assert.Equal("Adventure", s.Game.Scene);
				Assert.Equal("Tutorial1", AdventureController.CurrentDungeon);
				Assert.Equal(Tutorial1Stage.Start, Manager.Stage);
				Assert.Equal("Blank", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}
	}
}
