// Stand-in for the Unity engine's Quaternion (stubs/UnityEngine): only the members the game calls.
// A rotation is kept as its Euler angles in degrees (each in [0, 360)), which is all the game reads back.
namespace UnityEngine
{
	public struct Quaternion
	{
		private const float RadToDeg = 180f / Mathf.PI;

		private float _X;
		private float _Y;
		private float _Z;

		public static Quaternion identity
		{
			get { return new Quaternion(); }
		}

		// Euler angles in degrees; used by the Transform stand-in to combine rotations.
		public Vector3 eulerAngles
		{
			get { return new Vector3(_X, _Y, _Z); }
			set
			{
				_X = WrapDegrees(value.x);
				_Y = WrapDegrees(value.y);
				_Z = WrapDegrees(value.z);
			}
		}

		// Angles in degrees.
		public static Quaternion Euler(float x, float y, float z)
		{
			Quaternion q = new Quaternion();
			q.eulerAngles = new Vector3(x, y, z);
			return q;
		}

		// Angles in degrees; used by the Transform stand-in.
		public static Quaternion Euler(Vector3 euler)
		{
			return Euler(euler.x, euler.y, euler.z);
		}

		// The old API: angles in radians.
		public static Quaternion EulerAngles(float x, float y, float z)
		{
			return Euler(x * RadToDeg, y * RadToDeg, z * RadToDeg);
		}

		// The old API: the Euler angles in radians, each in [0, 2*PI).
		public Vector3 ToEuler()
		{
			return new Vector3(_X * Mathf.Deg2Rad, _Y * Mathf.Deg2Rad, _Z * Mathf.Deg2Rad);
		}

		private static float WrapDegrees(float Angle)
		{
			float Wrapped = Angle % 360f;
			if (Wrapped < 0f)
			{
				Wrapped += 360f;
			}
			if (Wrapped >= 360f)
			{
				Wrapped = 0f;
			}
			return Wrapped;
		}
	}
}
