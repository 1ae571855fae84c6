// The host's part (stubs/Player): the console start. Starts the game at "MainMenu" (or the scene named on the command line) and reads one command a line from standard input.
using System;
using System.IO;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] _Args)
		{
			string Scene = _Args.Length > 0 ? _Args[0] : "MainMenu";
			string SaveFolder = Environment.GetEnvironmentVariable("QUALEVEL_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QualeVel");
			GamePlayer Game = new GamePlayer(SaveFolder);
			Game.LoadScene(Scene);
			Game.RunFrames(2);
			string Line;
			while (!Game.bQuit && (Line = Console.ReadLine()) != null)
			{
				Console.Write(Game.Command(Line));
			}
			return 0;
		}
	}
}
