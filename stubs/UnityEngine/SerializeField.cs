// Stand-in for the Unity engine's SerializeField attribute (stubs/UnityEngine): marks a private field that JsonUtility saves.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
