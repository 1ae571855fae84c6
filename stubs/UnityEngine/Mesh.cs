// Stand-in for the Unity engine's Mesh (stubs/UnityEngine): only the members the game calls.
using System;

namespace UnityEngine
{
	// Plain data holder. As in the engine, the arrays are copied in and out, and an unset array reads as empty.
	public class Mesh : Object
	{
		private Vector3[] _Vertices = new Vector3[0];
		private Vector3[] _Normals = new Vector3[0];
		private Vector2[] _Uv = new Vector2[0];
		private Color[] _Colors = new Color[0];
		private int[] _Triangles = new int[0];

		public Vector3[] vertices
		{
			get { return Copy(_Vertices); }
			set { _Vertices = Copy(value); }
		}

		public Vector3[] normals
		{
			get { return Copy(_Normals); }
			set { _Normals = Copy(value); }
		}

		public Vector2[] uv
		{
			get { return Copy(_Uv); }
			set { _Uv = Copy(value); }
		}

		public Color[] colors
		{
			get { return Copy(_Colors); }
			set { _Colors = Copy(value); }
		}

		public int[] triangles
		{
			get { return Copy(_Triangles); }
			set { _Triangles = Copy(value); }
		}

		private static T[] Copy<T>(T[] Source)
		{
			if (Source == null)
			{
				return new T[0];
			}
			T[] Result = new T[Source.Length];
			Array.Copy(Source, Result, Source.Length);
			return Result;
		}
	}
}
