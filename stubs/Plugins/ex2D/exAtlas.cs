// Stand-in for the ex2D asset's exAtlas (stubs/Plugins): an atlas and its texture; with no art, the texture is a blank placeholder.
using UnityEngine;

public class exAtlas : Object
{
	public Texture2D texture = new Texture2D(64, 64);
}
