using System;
using System.IO;
using System.Reflection;
using Player;
using QualeVel;
using Path = System.IO.Path;
using UnityEngine;

namespace Game.Tests
{
	// Starts the Player in-process at a scene, with its saves in a temp folder of its own.
	public sealed class Session : IDisposable
	{
		public readonly GamePlayer Game;
		/// <summary>
		/// A fresh folder per session, so tests never read each other's saves; Dispose deletes it
		/// with everything in it.
		/// </summary>
		public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "qv-test-" + Guid.NewGuid().ToString("N"));

		public Session(string _Scene = "MainMenu", Action _BeforeStart = null)
		{
			Game = new GamePlayer(SaveFolder);
			// Static game state outlives a scene, as in Unity; a new process starts with the default view mode
			// and with the quest lists not yet read.
			QualeVel.ViewSystem.Mode = "MainMenu";
			// The game's dice are seeded, so that a test meets the same generated town and floors each run.
			Rules._Rnd = new System.Random(1);
			Wintellect.PowerCollections.Algorithms.Source = new System.Random(1);
			// The named fields are set to null through reflection, so they can be private. A
			// misspelt name makes GetField return null and the constructor throw.
			ResetStatics(typeof(QuestManager), "CompletedQuests", "ActiveQuests", "TutorialText");
			QuestManager.NewQuests.Clear();
			QuestManager.CompletedQuestsMessages.Clear();
			QuestManager.QuestStages.Clear();
			QualeVel.TemporaryFontPool.SmallFontQueue.Clear();
			// _BeforeStart runs after the statics are reset and before the scene loads, so
			// whatever it sets is in place when the scene starts.
			if (_BeforeStart != null)
			{
				_BeforeStart();
			}
			Game.LoadScene(_Scene);
			Game.RunFrames(2);
		}

		// A new game's state (Rules.ResetGame) in slot 1, adjusted by _Setup, continued from the main menu into the
		// Town; runs frames until TownController.Setup has finished. A new game opens with the first tutorial chat.
		public static Session Town(Action _Setup = null)
		{
			Session s = new Session("MainMenu", () =>
			{
				Rules.currentGameSlot = 0;
				Rules.ResetGame();
				if (_Setup != null)
				{
					_Setup();
				}
				// Flushed after _Setup, so the stored game state includes _Setup's changes before
				// the menu continues the game.
				Rules.FlushPrefs();
			});
			s.Run("tapat 500 500", "tap b1", "tap b1");
			// Waits at most 600 frames. If the Town never starts, the session is still returned
			// and the test's own asserts fail.
			for (int i = 0; i < 600 && !(s.Game.Scene == "Town" && TownController.Instance.bStarted); i++)
			{
				s.Game.RunFrames(1);
			}
			s.Game.RunFrames(2);
			return s;
		}

		static void ResetStatics(Type _Type, params string[] _Fields)
		{
			foreach (string Name in _Fields)
			{
				// Static fields take null as the target.
				_Type.GetField(Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, null);
			}
		}

		public string Run(params string[] _Commands)
		{
			string Out = "";
			foreach (string Command in _Commands)
			{
				Out += Game.Command(Command);
			}
			return Out;
		}

		public string View
		{
			get { return QualeVel.ViewManager.Manager.CurrentView.ViewID; }
		}

		public string SlotFile(int _Slot)
		{
			return Path.Combine(SaveFolder, "saveslot" + _Slot + ".json");
		}

		public void Dispose()
		{
			Directory.Delete(SaveFolder, true);
		}
	}
}
