using UnityEngine;

// Which atlas sprite (or border skin) a SpriteManager object shows, and whether it goes back to the reusable pool.
public class SpriteInfo : MonoBehaviour
{
	public string Atlas;
	public string Sprite;
	public bool bReusable;

	public string ID
	{
		get { return Atlas + "," + Sprite; }
	}
}
