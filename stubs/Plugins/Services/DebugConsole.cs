// Stand-in for the DebugConsole script (stubs/Plugins): an in-game log console; here the log goes to the engine's Debug output.
using UnityEngine;

public static class DebugConsole
{
	public static bool IsOpen { get; set; }

	public static void Log(string _Message)
	{
		Debug.Log(_Message);
	}
}
