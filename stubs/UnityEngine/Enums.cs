// Stand-in for the Unity engine's small enums (stubs/UnityEngine): only the values the game uses.
namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Linear
	}

	public enum FilterMode
	{
		Point,
		Trilinear
	}

	public enum FontStyle
	{
		Bold
	}

	public enum TextAnchor
	{
		LowerLeft
	}

	public enum TextureWrapMode
	{
		Clamp
	}

	public enum Space
	{
		Self
	}
}
