// Stand-in for the Unity engine's AsyncOperation (stubs/UnityEngine): only the type name is used.
namespace UnityEngine
{
	public class AsyncOperation
	{
	}
}
