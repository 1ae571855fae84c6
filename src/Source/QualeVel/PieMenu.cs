using UnityEngine;

namespace QualeVel
{
	// The radial menu of an actor; PieMenuManager lays its items out around its position, spacing apart.
	public class PieMenu : MonoBehaviour
	{
		public exSprite Sprite;
		public PieMenuItem[] menuItems;
		public float spacing;
	}
}
