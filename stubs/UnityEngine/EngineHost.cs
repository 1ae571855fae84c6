// The host's side of the Unity engine stand-in (stubs/UnityEngine): what the console Player reads and drives in place of Unity's own player loop.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static List<GameObject> Objects = new List<GameObject>();
		public static List<Object> PendingDestroys = new List<Object>();
		public static List<Coroutine> Coroutines = new List<Coroutine>();
		public static Action<Component> ComponentAdded;
		public static Action<Component> ComponentDestroyed;
		public static List<Exception> Exceptions = new List<Exception>();
		public static string PendingLevel;
		public static bool bQuitRequested;
		public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "QualeVel");
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		// As in Unity, an exception in a message or coroutine is logged and the game goes on.
		public static void ReportException(Exception _Exception)
		{
			Exceptions.Add(_Exception);
			Debug.LogError(_Exception.ToString());
		}

		public static void BeginFrame(float _DeltaTime)
		{
			Time.frameCount++;
			Time.deltaTime = _DeltaTime;
			Time.time += _DeltaTime;
			Time.timeSinceLevelLoad += _DeltaTime;
		}

		public static void SetInput(IEnumerable<KeyCode> _KeysDown, bool _bMouseDown, bool _bMouseUp, Vector3 _MousePosition)
		{
			Input.KeysDown.Clear();
			Input.KeysHeld.Clear();
			foreach (KeyCode Key in _KeysDown)
			{
				Input.KeysDown.Add(Key);
				Input.KeysHeld.Add(Key);
			}
			Input.MouseDown[0] = _bMouseDown;
			Input.MouseUp[0] = _bMouseUp;
			Input.mousePosition = _MousePosition;
		}

		public static void RunCoroutines(bool _bEndOfFrame)
		{
			foreach (Coroutine c in Coroutines.ToArray())
			{
				if (c.WaitsForEndOfFrame == _bEndOfFrame && !c.IsWaiting)
				{
					c.Step();
				}
			}
		}

		public static List<Component> ActiveComponents()
		{
			List<Component> Active = new List<Component>();
			foreach (GameObject Go in Objects)
			{
				if (!Go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in Go.Components)
				{
					Behaviour b = c as Behaviour;
					if (!c.bDestroyed && (b == null || b.enabled))
					{
						Active.Add(c);
					}
				}
			}
			return Active;
		}

		public static void FlushDestroys()
		{
			while (PendingDestroys.Count > 0)
			{
				Object o = PendingDestroys[0];
				PendingDestroys.RemoveAt(0);
				DestroyNow(o);
			}
		}

		public static void DestroyNow(Object o)
		{
			if (o.bDestroyed)
			{
				return;
			}
			GameObject Go = o as GameObject;
			if (Go == null)
			{
				Component c = (Component)o;
				DestroyComponent(c);
				c.gameObject.Components.Remove(c);
				return;
			}
			foreach (Transform Child in Go.transform.Children.ToArray())
			{
				DestroyNow(Child.gameObject);
			}
			foreach (Component c in Go.Components.ToArray())
			{
				DestroyComponent(c);
			}
			Go.transform.parent = null;
			Go.bDestroyed = true;
			Objects.Remove(Go);
		}

		static void DestroyComponent(Component c)
		{
			if (ComponentDestroyed != null)
			{
				ComponentDestroyed(c);
			}
			c.bDestroyed = true;
		}

		public static void UnloadScene()
		{
			foreach (GameObject Go in Objects.ToArray())
			{
				if (Go.transform.parent == null && !Go.bDontDestroyOnLoad)
				{
					DestroyNow(Go);
				}
			}
			PendingDestroys.Clear();
			Time.timeSinceLevelLoad = 0;
		}

		public static void Reset()
		{
			foreach (GameObject Go in Objects.ToArray())
			{
				DestroyNow(Go);
			}
			Objects.Clear();
			PendingDestroys.Clear();
			Coroutines.Clear();
			Exceptions.Clear();
			PendingLevel = null;
			bQuitRequested = false;
			Time.frameCount = 0;
			Time.time = 0;
			Time.timeSinceLevelLoad = 0;
		}
	}
}
