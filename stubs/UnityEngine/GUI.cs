// Stand-in for the Unity engine's GUI, GUIStyle and GUIStyleState (stubs/UnityEngine): only the members the game calls.
namespace UnityEngine
{
	public static class GUI
	{
		// Nothing is drawn.
		public static void Label(Rect position, string text, GUIStyle style)
		{
		}
	}

	public class GUIStyle
	{
		public TextAnchor alignment { get; set; }

		public int fontSize { get; set; }

		public FontStyle fontStyle { get; set; }

		public GUIStyleState normal { get; } = new GUIStyleState();
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }

		public Color textColor { get; set; }
	}
}
