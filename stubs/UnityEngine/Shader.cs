// Stand-in for the Unity engine's Shader (stubs/UnityEngine): only the members the game calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> ByName = new Dictionary<string, Shader>();

		// Nothing is drawn, so every name is found: one Shader object per name.
		public static Shader Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			lock (ByName)
			{
				Shader Found;
				if (!ByName.TryGetValue(name, out Found))
				{
					Found = new Shader();
					Found.name = name;
					ByName[name] = Found;
				}
				return Found;
			}
		}
	}
}
