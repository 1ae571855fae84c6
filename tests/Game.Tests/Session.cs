using System;
using System.IO;
using Player;
using UnityEngine;

namespace Game.Tests
{
	// Starts the Player in-process at a scene, with its saves in a temp folder of its own.
	public sealed class Session : IDisposable
	{
		public readonly GamePlayer Game;
		public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "qv-test-" + Guid.NewGuid().ToString("N"));

		public Session(string _Scene = "MainMenu", Action _BeforeStart = null)
		{
			Game = new GamePlayer(SaveFolder);
			// Static game state outlives a scene, as in Unity; a new process starts with the default view mode.
			QualeVel.ViewSystem.Mode = "MainMenu";
			if (_BeforeStart != null)
			{
				_BeforeStart();
			}
			Game.LoadScene(_Scene);
			Game.RunFrames(2);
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
