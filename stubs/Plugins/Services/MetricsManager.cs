// Stand-in for the analytics service (stubs/Plugins): no analytics can be had here, so events only go to the engine's Debug output.
using UnityEngine;

public static class MetricsManager
{
	public static void Init()
	{
	}

	public static void LogEvent(string _Event)
	{
		Debug.Log("Metrics: " + _Event);
	}
}
