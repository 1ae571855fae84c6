// Stand-in for the Unity engine's AudioClip (stubs/UnityEngine): only the type of AudioSource.clip.
namespace UnityEngine
{
	public class AudioClip : Object
	{
	}
}
