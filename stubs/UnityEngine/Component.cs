// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour (stubs/UnityEngine): owner links, enabled, and coroutines run by the host.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		GameObject _GameObject;

		internal void Attach(GameObject _Owner)
		{
			_GameObject = _Owner;
		}

		public GameObject gameObject
		{
			get { return _GameObject; }
		}

		public Transform transform
		{
			get { return _GameObject.transform; }
		}

		public override string name
		{
			get { return _GameObject.name; }
			set { _GameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return _GameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// This starts the routine even when the object is inactive, unlike Unity, which refuses
		/// with an error.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator _Routine)
		{
			Coroutine c = new Coroutine(this, _Routine);
			EngineHost.Coroutines.Add(c);
			c.Step();
			return c;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour Owner;
		internal IEnumerator Routine;
		internal bool bDone;

		internal Coroutine(MonoBehaviour _Owner, IEnumerator _Routine)
		{
			Owner = _Owner;
			Routine = _Routine;
		}

		internal bool WaitsForEndOfFrame
		{
			get { return Routine.Current is WaitForEndOfFrame; }
		}

		internal bool IsWaiting
		{
			get
			{
				Coroutine Inner = Routine.Current as Coroutine;
				return Inner != null && !Inner.bDone;
			}
		}

		internal void Step()
		{
			if (bDone)
			{
				return;
			}
			bool bMore = false;
			try
			{
				bMore = Owner != null && Routine.MoveNext();
			}
			catch (Exception e)
			{
				EngineHost.ReportException(e);
			}
			if (!bMore)
			{
				bDone = true;
				EngineHost.Coroutines.Remove(this);
			}
		}
	}
}
