// Stand-in for the Steam service (stubs/Plugins): Steam can't be had here, so Init connects to nothing and Quit only ends the application.
using UnityEngine;

public static class SteamManager
{
	public static void Init()
	{
	}

	public static void Quit()
	{
		Application.Quit();
	}
}
