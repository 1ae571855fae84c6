/*
 * Drives the game through Session with tap, key and frames commands to check the settings,
 * credits, key-binding and debug menus in the town and in a dungeon, and the awards a dungeon win
 * hands out. Each test builds a fresh Session and asserts on the current view, on Rules,
 * PlayerPrefs and other static state, and on the text that "show" returns. Most tests end by
 * checking that EngineHost.Exceptions is empty. Town sessions come from Session.Town, most with
 * QuietTown as their setup, and dungeon sessions come from DungeonTests.Dungeon.
 */
using QualeVel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class OptionsTests
	{
		/// <summary>
		/// Runs as a Session.Town setup, before the town loads; a tutorial stage of 5 keeps a chat
		/// from opening by itself over the menus being tapped.
		/// </summary>
		static void QuietTown()
		{
			Rules.SetGamestateInt("TownTutorialStage", 5);
		}

		[Fact]
		public void TownSettingsChangeWhatTheGameReadsAndResumeReturnsToTheTown()
		{
			using (Session s = Session.Town(QuietTown))
			{
				s.Run("tap Town", "tap Settings");
				Assert.Equal("System", s.View);
				// Each tap flips one setting away from its new-game value, and the asserts read
				// each one back from where the game keeps it: gamestate ints, the handedness rule,
				// PlayerPrefs and the sound manager's mute flag.
				s.Run("tap Gore", "tap Shake", "tap Hand", "tap Compass", "tap Controller", "tap Sound");
				Assert.Equal(0, Rules.GetGamestateInt("Gore", 1));
				Assert.Equal(0, Rules.GetGamestateInt("EnableShake", 1));
				Assert.Equal("Left", Rules.GetHandedness());
				Assert.Equal(1, PlayerPrefs.GetInt("DisableController", 0));
				Assert.True(SoundManager.GlobalSoundMute);
				// The labels in the show output must change too, not only the stored values.
				string Shown = s.Run("show");
				Assert.Contains("\"gore: off\"", Shown);
				Assert.Contains("\"hand: left\"", Shown);
				// Sound is tapped a second time so that mute is off again, which checks that the
				// toggle works both ways.
				s.Run("tap Sound", "tap Resume");
				Assert.False(SoundManager.GlobalSoundMute);
				Assert.Equal("Town", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void DungeonSystemButtonOpensSettingsAndAHandednessChangeMovesTheHudOnResume()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				s.Run("tap CommandSystem");
				Assert.Equal("System", s.View);
				// Hand switches to the left hand; the HUD only moves once Resume returns to the
				// Dungeon view, where the ability panel is expected at the bottom right.
				s.Run("tap Hand", "tap Resume");
				Assert.Equal("Dungeon", s.View);
				Assert.Equal(ViewControlAnchor.BotRight, ViewManager.Manager["Dungeon"]["AbilityPanel"].Anchor);
				// Escape from the System view must also return to the dungeon, the same as Resume.
				s.Run("tap CommandSystem", "key Escape");
				Assert.Equal("Dungeon", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TownCreditsAreLaidOutAndReturnToTheTownAndMainMenuLeavesTheTown()
		{
			using (Session s = Session.Town(QuietTown))
			{
				s.Run("tap Town", "tap Settings", "tap Credits");
				Assert.Equal("Credits", s.View);
				// The position of the back command in the show output pins the credits layout.
				Assert.Contains("Command-Back @ 44,724", s.Run("show"));
				s.Run("tap Back");
				Assert.Equal("Town", s.View);
				// Sixty frames let the main-menu scene load before both the scene and
				// ViewSystem.Mode are checked.
				s.Run("tap Settings", "tap MainMenu", "frames 60");
				Assert.Equal("MainMenu", s.Game.Scene);
				Assert.Equal("MainMenu", ViewSystem.Mode);
				s.Run("tap b4", "tap Back");
				Assert.Equal("MainMenu", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AnotherSlotContinuedAfterTheMainMenuShowsItsOwnGoldAndHand()
		{
			// Slot 2 holds 77 gold and the right hand; slot 1, where the town starts, 500 gold and the left hand.
			using (Session s = Session.Town(() =>
			{
				QuietTown();
				Rules.currentGameSlot = 1;
				Rules.SetResource("Gold", 77);
				// Flushing before the slot index goes back to 0 saves the 77 gold to slot index 1;
				// Session.Town flushes again after this setup, with index 0 only.
				Rules.FlushPrefs();
				Rules.currentGameSlot = 0;
				Rules.SetResource("Gold", 500);
				// The left hand is set only in the first slot, so a right hand after switching
				// shows that the setting is loaded per slot.
				Rules.SetHandedness("Left");
			}))
			{
				// After the return to the main menu, b1 and b2 continue into the second slot, and
				// 120 frames let that town load before Town is tapped.
				s.Run("tap Town", "tap Settings", "tap MainMenu", "frames 60", "tap b1", "tap b2", "frames 120", "tap Town");
				Assert.Equal("Town", s.Game.Scene);
				Assert.Contains("\"77\"", s.Run("show"));
				Assert.Contains("\"hand: right\"", s.Run("tap Settings", "show"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void QuitGameEndsTheApplication()
		{
			using (Session s = Session.Town(QuietTown))
			{
				// One frame runs after Quit before bQuit is read.
				s.Run("tap Town", "tap Settings", "tap Quit", "frames 1");
				Assert.True(s.Game.bQuit);
			}
		}

		/// <summary>
		/// Finds an action's row by scanning cInput rows from 0 until the text in column 0 equals
		/// _Action; Remap takes that row number.
		/// </summary>
		static int ActionIndex(string _Action)
		{
			int i = 0;
			while (cInput.GetText(i, 0) != _Action)
			{
				i++;
			}
			return i;
		}

		[Fact]
		public void AReboundKeyActsAtOnceAndSurvivesARestart()
		{
			// A first start on this device, then a rebinding, then a restart.
			using (Session s = Session.Town(() => { QuietTown(); InputManager.bInitialized = false; }))
			{
				// The finally block resets the inputs so that the B rebinding does not carry into
				// other tests through cInput's static state.
				try
				{
					int Back = ActionIndex("Back");
					s.Run("tap Town", "tap Settings", "tap Bindings");
					Assert.Equal("Bindings", s.View);
					// Remap takes the binding column and then the action row; column 1 is the one
					// later read back as B.
					s.Run("tap Remap:1:" + Back);
					Assert.Contains("\"press a key\"", s.Run("show"));
					s.Run("key B", "frames 1");
					Assert.Equal("Bindings", s.View);
					Assert.Equal("B", cInput.GetText("Back", 1));
					Assert.DoesNotContain("\"press a key\"", s.Run("show"));
					// Escape no longer leaves Bindings, while the newly bound B does and returns
					// to System.
					s.Run("key Escape");
					Assert.Equal("Bindings", s.View);
					s.Run("key B");
					Assert.Equal("System", s.View);
					// A restart sets every default binding again.
					InputManager.bInitialized = false;
					// Going to the main menu with bInitialized cleared runs input setup again,
					// which must keep the saved B in column 1 and restore the default in column 2.
					s.Run("tap MainMenu", "frames 60");
					Assert.Equal("MainMenu", s.Game.Scene);
					Assert.True(InputManager.bInitialized);
					Assert.Equal("B", cInput.GetText("Back", 1));
					Assert.Equal("JoystickButton1", cInput.GetText("Back", 2));
					Assert.Empty(EngineHost.Exceptions);
				}
				finally
				{
					cInput.ResetInputs();
				}
			}
		}

		[Fact]
		public void ArrowKeysAndSpaceWorkTheSettingsMenuAndEscapeLeavesIt()
		{
			using (Session s = Session.Town(QuietTown))
			{
				// Space and then Escape from the town must leave the System view showing.
				s.Run("tap Town", "key Space", "key Escape");
				Assert.Equal("System", s.View);
				// Nothing is selected at first: the first move enters the grid from its far side.
				s.Run("key DownArrow", "key LeftArrow", "key DownArrow", "key Space");
				Assert.Equal("Left", Rules.GetHandedness());
				// One step right from Hand reaches Bindings.
				s.Run("key RightArrow", "key Space");
				Assert.Equal("Bindings", s.View);
				// The first Escape leaves Bindings for System, and the second leaves System for
				// the town.
				s.Run("key Escape", "key Escape");
				Assert.Equal("Town", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TownDebugMenuGivesAndZeroesResourcesUnlocksDungeonsAndOpensTheConsole()
		{
			using (Session s = Session.Town(QuietTown))
			{
				// The console may already be open, so its state is read first; the first Debug tap
				// must flip it and the second flips it back.
				bool bConsole = DebugConsole.IsOpen;
				// F2 alone leaves the town view in place; only RightAlt with F2 opens the debug
				// menu.
				s.Run("tap Town", "key F2");
				Assert.Equal("Town", s.View);
				s.Run("key RightAlt+F2");
				Assert.Equal("Debug", s.View);
				s.Run("tap Add Resources");
				Assert.Equal(100000, Rules.GetResource("Gold"));
				Assert.Equal(10000, Rules.GetResource("Jewel"));
				Assert.Contains("\"Added a bunch of resource!", s.Run("show"));
				// Space dismisses the message before Zero Resources and again after it.
				s.Run("key Space", "tap Zero Resources", "key Space");
				Assert.Equal(0, Rules.GetResource("Gold"));
				Assert.Equal(0, Rules.GetResource("Jewel"));
				s.Run("tap Debug");
				Assert.NotEqual(bConsole, DebugConsole.IsOpen);
				s.Run("tap Debug");
				// The unlock is checked through one dungeon-and-class win and through the tutorial
				// stage jumping to 9999.
				s.Run("tap Dungeon Unlock", "key Space");
				Assert.True(Rules.WonDungeonWithClass("Hills3_Easy", "Farmer"));
				Assert.Equal(9999, TownController.Instance.TutorialStage);
				s.Run("tap Back");
				Assert.Equal("Town", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TownDebugClassUnlockUnlocksEveryClassAndItsFirstPowers()
		{
			using (Session s = Session.Town(QuietTown))
			{
				s.Run("tap Town", "key RightAlt+F2", "tap Class Unlock");
				Assert.Contains("\"All Classes and Powers unlocked!", s.Run("show"));
				Assert.True(Rules.HasGamestate("U_Class_Wizard"));
				Assert.Equal(1, Rules.GetGamestateInt("UA_WZ_MM", 0));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TownDebugMenuWinsEverythingAddsAndResetsItemsAdvancesANodeAndBuildsEveryPlot()
		{
			// Ticks five hours ahead go into the saved resource-node record, so the node is not
			// yet due when the town loads.
			long Later = System.DateTime.Now.AddHours(5).Ticks;
			using (Session s = Session.Town(() => { QuietTown(); Rules.SetGamestateString("RNodes", "7-" + Later + "-Lumber-Y"); }))
			{
				s.Run("tap Town", "key RightAlt+F2", "tap WinAllNormal", "key Space");
				Assert.True(Rules.WonDungeonWithClass("Swamp2_Easy", "Wizard"));
				Assert.True(Rules.WonDungeonWithClass("Woods1_Easy", "Vampire"));
				s.Run("tap Add Items", "key Space");
				Assert.True(Rules.HasItem("Accessory_Useless"));
				Assert.True(Rules.HasItem("Fangs_WispKing"));
				Assert.True(Rules.HasItem("ThiefArmor_Mongoose"));
				s.Run("tap ItemReset");
				Assert.False(Rules.HasItem("Fangs_WispKing"));
				// Advance Node must bring the single node's spawn time to now or earlier.
				s.Run("tap Advance Node");
				Assert.Contains("Total Nodes:1", s.Run("show"));
				Assert.True(Rules.GetResourceNodes()[0].SpawnTime <= System.DateTime.Now);
				s.Run("key Space");
				// Before BuildAll at least one building has a PlotSlot part; two frames after it,
				// none does.
				Assert.Contains(TownController.Instance.Map.BuildingsByID.Values, A => A.HasPart("PlotSlot"));
				s.Run("tap BuildAll", "frames 2");
				Assert.DoesNotContain(TownController.Instance.Map.BuildingsByID.Values, A => A.HasPart("PlotSlot"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void DungeonDebugMenuCyclesTheCompassAndRegeneratesTheLevel()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				s.Run("key RightAlt+F2");
				Assert.Equal("Debug", s.View);
				// The compass size is read before the tap; it cycles through five values, so 4
				// becomes 0 and 1 becomes 2, in PlayerPrefs and in ViewDungeon alike.
				int Compass = PlayerPrefs.GetInt("CompassSize", 0);
				s.Run("tap CompassSize");
				Assert.Equal((Compass + 1) % 5, PlayerPrefs.GetInt("CompassSize", 0));
				Assert.Equal((Compass + 1) % 5, ViewDungeon.CompassSize);
				s.Run("tap Back");
				Assert.Equal("Dungeon", s.View);
				AdventureController Old = AdventureController.Controller;
				s.Run("key RightAlt+F2", "tap Restart", "frames 60");
				// Restart swaps in a new AdventureController. Frames run until a controller that
				// differs from the old one has started, capped at 300 so that a stuck restart
				// fails the asserts instead of hanging.
				for (int i = 0; i < 300 && (AdventureController.Controller == null || AdventureController.Controller == Old || !AdventureController.Controller.bStarted); i++)
				{
					s.Game.Frame();
				}
				Assert.NotSame(Old, AdventureController.Controller);
				Assert.Equal("Adventure", s.Game.Scene);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AWinEarnsItsAchievementAwardsAndShowsThemOnTheCompleteView()
		{
			// The level is set before the dungeon starts.
			using (Session s = DungeonTests.Dungeon("Woods1_Savage", "Farmer", () => AdventureController._CurrentLevel = 3))
			{
				// The achievement starts unearned, so the win below is what earns it.
				Assert.False(AchivementManager.TestAchivement("Woods1_Savage"));
				// Places the hero beside a spawned exit door and lets 100 frames play out the win.
				s.Run(DungeonTests.Beside(DungeonTests.Spawn("ExitDoor")), "frames 100");
				Assert.Equal("DungeonComplete", s.View);
				Assert.True(AchivementManager.TestAchivement("Woods1_Savage"));
				Assert.Contains("Pitchfork_Flaming", Rules.UnlockedItems);
				Assert.Contains("\"New item available in shop: ", s.Run("show"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AWinsJewelAwardPaysItsJewels()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer", () => AdventureController._CurrentLevel = 2))
			{
				// Jewels before the win; afterwards the balance must have grown by exactly the
				// JewelsCollected the controller reports, which must be between 1 and 3.
				int Jewels = Rules.GetResource("Jewel", 0);
				s.Run(DungeonTests.Beside(DungeonTests.Spawn("ExitDoor")), "frames 100");
				Assert.Equal("DungeonComplete", s.View);
				Assert.Contains("J", AdventureController.Controller.AwardsCollected);
				Assert.InRange(AdventureController.Controller.JewelsCollected, 1, 3);
				Assert.Equal(Jewels + AdventureController.Controller.JewelsCollected, Rules.GetResource("Jewel", 0));
				Assert.Contains("\"Pine cones\"", s.Run("show"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AnAchievementAlreadyEarnedGivesNoAwardAgain()
		{
			// With DW_WOODS1_EASY marked as earned before the run, AwardsCollected stays empty
			// after the same win.
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer", () => { AdventureController._CurrentLevel = 2; Rules.SetGamestateInt("DW_WOODS1_EASY", 1); }))
			{
				s.Run(DungeonTests.Beside(DungeonTests.Spawn("ExitDoor")), "frames 100");
				Assert.Equal("DungeonComplete", s.View);
				Assert.Empty(AdventureController.Controller.AwardsCollected);
			}
		}
	}
}
