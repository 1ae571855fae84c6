// Stand-in for the Unity engine's QualitySettings (stubs/UnityEngine): only the members the game calls.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }

		public static int pixelLightCount { get; set; }

		public static int antiAliasing { get; set; }
	}
}
