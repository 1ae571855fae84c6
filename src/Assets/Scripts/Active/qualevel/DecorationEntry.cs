/*
 * Holds one decoration's sprite key, name, value, position offset and scale, all set by the
 * constructor.
 */
using UnityEngine;

namespace QualeVel
{
	class DecorationEntry
	{
		public string Sprite;
		public string Name;
		public string Value;
		public Vector3 Offset;
		public float Scale;
		
		public DecorationEntry(string s, string n, string v, Vector3 o, float sc)
		{
			Sprite = s;
			Name = n;
			Value = v;
			Offset = o;
			Scale = sc;
		}
	}
}
