// Stand-in for the ex2D asset's exGUIBorder (stubs/Plugins): a border of fixed, non-zero width on each side.
using UnityEngine;

public class exGUIBorder
{
	public const int DefaultBorder = 8;

	public RectOffset border = new RectOffset(DefaultBorder, DefaultBorder, DefaultBorder, DefaultBorder);
}
