using UnityEngine;

namespace QualeVel
{
	// One entry of a PieMenu: the command it fires, the cInput action that picks it, its icon.
	public class PieMenuItem
	{
		public string command;
		public string Input;
		public Texture2D icon;
	}
}
