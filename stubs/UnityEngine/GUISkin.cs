// Stand-in for the Unity engine's GUISkin (stubs/UnityEngine): only cast to from Resources.Load.
namespace UnityEngine
{
	public class GUISkin : Object
	{
	}
}
