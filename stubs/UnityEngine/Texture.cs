// Stand-in for the Unity engine's Texture (stubs/UnityEngine): only the members the game calls.
namespace UnityEngine
{
	public class Texture : Object
	{
		// Set by the stand-ins that make textures (Texture2D, placeholder art).
		public int width { get; internal set; }

		public int height { get; internal set; }

		public FilterMode filterMode { get; set; }

		public TextureWrapMode wrapMode { get; set; }
	}
}
