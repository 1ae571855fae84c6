// Stand-in for the Unity engine's UnityEngine.Object (stubs/UnityEngine): names, Destroy at frame end, Instantiate, and Unity's rule that a destroyed object equals null.
using System;

namespace UnityEngine
{
	public class Object
	{
		string _Name = "";
		internal bool bDestroyed;

		public virtual string name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.bDestroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object o)
		{
			return this == (o as Object);
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public static void Destroy(Object o)
		{
			if (!IsNull(o) && !EngineHost.PendingDestroys.Contains(o))
			{
				EngineHost.PendingDestroys.Add(o);
			}
		}

		public static void DestroyObject(Object o)
		{
			Destroy(o);
		}

		public static void DontDestroyOnLoad(Object o)
		{
			GameObject Go = o as GameObject;
			if (o is Component)
			{
				Go = ((Component)o).gameObject;
			}
			if (Go != null)
			{
				Go.transform.Root().gameObject.bDontDestroyOnLoad = true;
			}
		}

		public static Object Instantiate(Object original)
		{
			// A null original throws NullReferenceException here, unlike Unity, which throws
			// ArgumentException.
			return original.CloneObject();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)original.CloneObject();
		}

		internal virtual Object CloneObject()
		{
			Object Clone = (Object)MemberwiseClone();
			Clone.bDestroyed = false;
			return Clone;
		}
	}
}
