// Stand-in for the Unity engine's Material (stubs/UnityEngine): only the members the game calls.
namespace UnityEngine
{
	public class Material : Object
	{
		public Texture mainTexture { get; set; }

		public Vector2 mainTextureOffset { get; set; }

		public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);

		public Shader shader { get; set; }
	}
}
