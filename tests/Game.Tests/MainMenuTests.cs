/*
 * Drives the main menu through Session scripts: its labels and title fade-in, credits, the music
 * toggle, new game and continue by slot, quitting, and writes of the slot file. NewGame taps
 * through to a difficulty button, and later tests reload MainMenu to act on the slot it filled;
 * the checks tie b1, b2 and b3 to Easy, Hard and Savage. Each test builds its own Session inside a
 * using block.
 */
using System.IO;
using QualeVel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MainMenuTests
	{
		// Starts a new game in slot 1 at the given difficulty button, through the main menu.
		static void NewGame(Session s, string _Difficulty)
		{
			// Every menu script here opens with "tapat 500 500" before tapping buttons; 120 frames
			// let the new game load.
			s.Run("tapat 500 500", "tap b2", "tap b1", "tap " + _Difficulty, "frames 120");
		}

		[Fact]
		public void MainMenuShowsItsButtonsAndRevealsTheTitle()
		{
			using (Session s = new Session())
			{
				string Shown = s.Run("show");
				foreach (string Label in new[] { "\"new game\"", "\"quit\"", "\"credits\"", "Command{nopunch}-b1", "Command{nopunch}-Music" })
				{
					Assert.Contains(Label, Shown);
				}
				s.Run("frames 10");
				// After 10 frames the title's sprite must be fully opaque, alpha 1.
				Assert.Equal(1f, ViewManager.Manager.CurrentView["Title"].Elements["ButtonFace"].GetComponent<exSprite>().color.a);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void CreditsScrollAndGoBack()
		{
			using (Session s = new Session())
			{
				s.Run("tapat 500 500", "tap b4");
				Assert.Equal("Credits", s.View);
				string Before = s.Run("show");
				Assert.Contains("\"Thanks\"", Before);
				s.Run("key PageDown", "frames 5");
				// PageDown must change the shown text, proving the credits moved.
				Assert.NotEqual(Before, s.Run("show"));
				s.Run("tap Back");
				Assert.Equal("MainMenu", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void MusicTogglesMuteAndIcon()
		{
			using (Session s = new Session())
			{
				bool Muted = SoundManager.GlobalSoundMute;
				s.Run("tapat 500 500", "tap Music");
				Assert.Equal(!Muted, SoundManager.GlobalSoundMute);
				string Icon = GameObject.Find("Command{nopunch}-Music").GetComponent<SpriteInfo>().ID;
				// The icon follows the new state: music_off after muting, music_on after unmuting.
				Assert.Equal(Muted ? "MainMenuAltas1,music_on" : "MainMenuAltas1,music_off", Icon);
				// The second tap puts the shared mute flag back as it was found.
				s.Run("tap Music");
				Assert.Equal(Muted, SoundManager.GlobalSoundMute);
			}
		}

		[Fact]
		public void NewGameWritesTheSlotAndLoadsTheDungeon()
		{
			using (Session s = new Session())
			{
				NewGame(s, "b2");
				Assert.Equal("Adventure", s.Game.Scene);
				Assert.True(File.Exists(s.SlotFile(0)));
				Assert.Equal("Hard", Rules.GetDifficulty());
				Assert.True(Rules.HasItem("Pitchfork"));
			}
		}

		[Fact]
		public void NewGameOverAFilledSlotAsksFirst()
		{
			using (Session s = new Session())
			{
				NewGame(s, "b1");
				s.Game.LoadScene("MainMenu");
				// b3 over a filled slot asks first; No keeps MainMenu and the Easy game, and Yes
				// then starts a Savage game.
				s.Run("tapat 500 500", "tap b2", "tap b1", "tap b3");
				Assert.Equal("_DialogYesNo", s.View);
				s.Run("tap No");
				Assert.Equal("MainMenu", s.Game.Scene);
				Assert.Equal("Easy", Rules.GetDifficulty());
				s.Run("tap b3", "tap Yes", "frames 120");
				Assert.Equal("Adventure", s.Game.Scene);
				Assert.Equal("Savage", Rules.GetDifficulty());
			}
		}

		[Fact]
		public void ContinueLoadsAFilledSlotIntoTheTown()
		{
			using (Session s = new Session())
			{
				NewGame(s, "b2");
				s.Game.LoadScene("MainMenu");
				// Tapping b1 then b2 stays in MainMenu; a further b1 loads the slot into Town and
				// leaves a .lastgood file beside the slot file.
				s.Run("tapat 500 500", "tap b1", "tap b2", "frames 60");
				Assert.Equal("MainMenu", s.Game.Scene);
				s.Run("tap b1", "frames 120");
				Assert.Equal("Town", s.Game.Scene);
				Assert.True(File.Exists(s.SlotFile(0) + ".lastgood"));
			}
		}

		[Fact]
		public void QuitEndsThePlayer()
		{
			using (Session s = new Session())
			{
				s.Run("tapat 500 500", "tap b3");
				Assert.True(s.Game.bQuit);
			}
		}

		[Fact]
		public void EveryGameStateChangeRewritesTheSlot()
		{
			using (Session s = new Session())
			{
				NewGame(s, "b2");
				// Setting a gamestate int must rewrite the slot at once, so the key appears in the
				// file with no explicit save.
				Rules.SetGamestateInt("Gore", 0);
				Assert.Contains("Gore", File.ReadAllText(s.SlotFile(0)));
			}
		}

		[Fact]
		public void LegacyPrefsAreImportedAtStart()
		{
			// Legacy PlayerPrefs keys are set before the session starts; at start the slot file
			// must be created and U_Farm carried into the gamestate.
			using (Session s = new Session("MainMenu", () => { PlayerPrefs.SetInt("Difficulty", 1); PlayerPrefs.SetInt("U_Farm", 1); }))
			{
				Assert.True(File.Exists(s.SlotFile(0)));
				Assert.Equal(1, Rules.GetGamestateInt("U_Farm", 0));
			}
		}
	}
}
