// Stand-in for the Unity engine's Random (stubs/UnityEngine): only the members the game calls.
namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random Source = new System.Random();

		// A float between min and max.
		public static float Range(float min, float max)
		{
			return min + (max - min) * NextFloat();
		}

		// A point inside the sphere of radius 1 around the origin, evenly spread.
		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3(NextFloat() * 2f - 1f, NextFloat() * 2f - 1f, NextFloat() * 2f - 1f);
					if (p.x * p.x + p.y * p.y + p.z * p.z <= 1f)
					{
						return p;
					}
				}
			}
		}

		private static float NextFloat()
		{
			lock (Source)
			{
				return (float)Source.NextDouble();
			}
		}
	}
}
