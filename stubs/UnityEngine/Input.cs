// Stand-in for the Unity engine's Input (stubs/UnityEngine): keys and mouse buttons as the host sets them for the current frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
		internal static bool[] MouseDown = new bool[3];
		internal static bool[] MouseUp = new bool[3];

		public static Vector3 mousePosition { get; internal set; }

		public static bool mousePresent
		{
			// This is always true here, unlike Unity, which reports whether a mouse is attached.
			get { return true; }
		}

		public static bool anyKeyDown
		{
			get { return KeysDown.Count > 0 || MouseDown[0] || MouseDown[1] || MouseDown[2]; }
		}

		public static bool GetKey(KeyCode _Key)
		{
			return KeysHeld.Contains(_Key);
		}

		public static bool GetKeyDown(KeyCode _Key)
		{
			return KeysDown.Contains(_Key);
		}

		public static bool GetMouseButtonDown(int _Button)
		{
			return MouseDown[_Button];
		}

		public static bool GetMouseButtonUp(int _Button)
		{
			return MouseUp[_Button];
		}

		public static string[] GetJoystickNames()
		{
			// This is always empty here, whatever controllers are connected, unlike Unity.
			return new string[0];
		}

		public static void ResetInputAxes()
		{
			KeysHeld.Clear();
			KeysDown.Clear();
			MouseDown = new bool[3];
			MouseUp = new bool[3];
		}
	}
}
