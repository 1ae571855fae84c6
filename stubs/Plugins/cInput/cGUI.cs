// Stand-in for the cInput asset's cGUI (stubs/Plugins): holds the skin the game sets; nothing is drawn.
using UnityEngine;

public static class cGUI
{
	public static GUISkin cSkin { get; set; }
}
