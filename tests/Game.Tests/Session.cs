using System;
using System.IO;
using Player;

namespace Game.Tests
{
	// Starts the Player in-process at a scene, with its saves in a temp folder of its own.
	public sealed class Session : IDisposable
	{
		public readonly GamePlayer Game;
		public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "qv-test-" + Guid.NewGuid().ToString("N"));

		public Session(string _Scene = "MainMenu")
		{
			Game = new GamePlayer(SaveFolder);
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

		public void Dispose()
		{
			Directory.Delete(SaveFolder, true);
		}
	}
}
