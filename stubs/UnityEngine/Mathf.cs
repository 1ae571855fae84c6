// Stand-in for the Unity engine's Mathf (stubs/UnityEngine): only the members the game calls.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Infinity = float.PositiveInfinity;

		public static int Abs(int value)
		{
			return Math.Abs(value);
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static float Cos(float f)
		{
			return MathF.Cos(f);
		}

		public static float Sin(float f)
		{
			return MathF.Sin(f);
		}

		public static float Sqrt(float f)
		{
			return MathF.Sqrt(f);
		}

		public static float Floor(float f)
		{
			return MathF.Floor(f);
		}

		// Halves round to the even neighbour, as the engine does.
		public static float Round(float f)
		{
			return MathF.Round(f);
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		// Used by the collider and raycast stand-ins.
		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		// t is clamped to [0, 1].
		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp(t, 0f, 1f);
		}

		// Like Lerp, but goes the short way round between two angles in degrees.
		public static float LerpAngle(float a, float b, float t)
		{
			return a + DeltaAngle(a, b) * Clamp(t, 0f, 1f);
		}

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (MathF.Abs(target - current) <= maxDelta)
			{
				return target;
			}
			return current + MathF.Sign(target - current) * maxDelta;
		}

		// Like MoveTowards, but for angles in degrees, going the short way round.
		public static float MoveTowardsAngle(float current, float target, float maxDelta)
		{
			float Delta = DeltaAngle(current, target);
			if (-maxDelta < Delta && Delta < maxDelta)
			{
				return target;
			}
			return MoveTowards(current, current + Delta, maxDelta);
		}

		// The signed shortest difference from current to target in degrees, in [-180, 180].
		private static float DeltaAngle(float current, float target)
		{
			float Delta = (target - current) % 360f;
			if (Delta < 0f)
			{
				Delta += 360f;
			}
			if (Delta > 180f)
			{
				Delta -= 360f;
			}
			return Delta;
		}

		// 2D gradient noise: smooth, deterministic, 0.5 at every integer lattice point, within [0, 1].
		public static float PerlinNoise(float x, float y)
		{
			float CellX = MathF.Floor(x);
			float CellY = MathF.Floor(y);
			int X0 = (int)(long)CellX & 255;
			int Y0 = (int)(long)CellY & 255;
			float Dx = x - CellX;
			float Dy = y - CellY;

			float N00 = Gradient(Hash(X0, Y0), Dx, Dy);
			float N10 = Gradient(Hash(X0 + 1, Y0), Dx - 1f, Dy);
			float N01 = Gradient(Hash(X0, Y0 + 1), Dx, Dy - 1f);
			float N11 = Gradient(Hash(X0 + 1, Y0 + 1), Dx - 1f, Dy - 1f);

			float U = Fade(Dx);
			float V = Fade(Dy);
			float Bottom = N00 + (N10 - N00) * U;
			float Top = N01 + (N11 - N01) * U;
			float Noise = Bottom + (Top - Bottom) * V;

			// With unit gradients the noise lies within +-sqrt(2)/2; map that onto [0, 1].
			return Clamp(0.5f + Noise * (0.5f / 0.70710678f), 0f, 1f);
		}

		private static readonly int[] Permutation = BuildPermutation();

		// A fixed shuffle of 0..255 (own xorshift with a constant seed), doubled so lookups need no wrap.
		private static int[] BuildPermutation()
		{
			int[] Table = new int[512];
			for (int i = 0; i < 256; i++)
			{
				Table[i] = i;
			}
			uint State = 0x9E3779B9u;
			for (int i = 255; i > 0; i--)
			{
				State ^= State << 13;
				State ^= State >> 17;
				State ^= State << 5;
				int j = (int)(State % (uint)(i + 1));
				int Swap = Table[i];
				Table[i] = Table[j];
				Table[j] = Swap;
			}
			for (int i = 0; i < 256; i++)
			{
				Table[256 + i] = Table[i];
			}
			return Table;
		}

		private static int Hash(int X, int Y)
		{
			return Permutation[Permutation[X] + Y];
		}

		// One of eight unit directions, 45 degrees apart, dotted with the offset from the lattice point.
		private static float Gradient(int HashValue, float Dx, float Dy)
		{
			const float Diagonal = 0.70710678f;
			switch (HashValue & 7)
			{
				case 0: return Dx;
				case 1: return -Dx;
				case 2: return Dy;
				case 3: return -Dy;
				case 4: return (Dx + Dy) * Diagonal;
				case 5: return (Dx - Dy) * Diagonal;
				case 6: return (-Dx + Dy) * Diagonal;
				default: return (-Dx - Dy) * Diagonal;
			}
		}

		// 6t^5 - 15t^4 + 10t^3: smooth at both ends.
		private static float Fade(float t)
		{
			return t * t * t * (t * (t * 6f - 15f) + 10f);
		}
	}
}
