// Stand-in for the Unity engine's GameObject (stubs/UnityEngine): components, active state, Find by name, and deep copies for Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> Components = new List<Component>();
		internal bool bAsset;
		internal bool bDontDestroyOnLoad;
		bool _bActiveSelf = true;
		Transform _Transform;

		public string tag { get; set; }
		public int layer { get; set; }

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string _Name) : this(_Name, false)
		{
		}

		internal GameObject(string _Name, bool _bAsset)
		{
			name = _Name;
			tag = "Untagged";
			bAsset = _bAsset;
			_Transform = new Transform();
			_Transform.Attach(this);
			Components.Add(_Transform);
			if (!bAsset)
			{
				EngineHost.Objects.Add(this);
			}
		}

		public Transform transform
		{
			get { return _Transform; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = _Transform; t != null; t = t.parent)
				{
					if (!t.gameObject._bActiveSelf)
					{
						return false;
					}
				}
				return !bDestroyed;
			}
		}

		public void SetActive(bool _bActive)
		{
			_bActiveSelf = _bActive;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type _Type)
		{
			Component c = (Component)Activator.CreateInstance(_Type);
			c.Attach(this);
			Components.Add(c);
			if (!bAsset && EngineHost.ComponentAdded != null)
			{
				EngineHost.ComponentAdded(c);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type _Type)
		{
			foreach (Component c in Components)
			{
				if (!c.bDestroyed && _Type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public static GameObject Find(string _Name)
		{
			foreach (GameObject Go in EngineHost.Objects)
			{
				// This matches the exact name only, unlike Unity, which also accepts a
				// slash-separated path.
				if (Go.name == _Name && Go.activeInHierarchy)
				{
					return Go;
				}
			}
			return null;
		}

		internal override Object CloneObject()
		{
			// The copy keeps the original's name, unlike Unity's Instantiate, which adds (Clone)
			// to it.
			return CloneInto(null);
		}

		GameObject CloneInto(Transform _Parent)
		{
			GameObject Clone = new GameObject(name, false);
			Clone.tag = tag;
			Clone.layer = layer;
			Clone._bActiveSelf = _bActiveSelf;
			Clone.transform.parent = _Parent;
			Clone.transform.localPosition = transform.localPosition;
			Clone.transform.localRotation = transform.localRotation;
			Clone.transform.localScale = transform.localScale;
			foreach (Component c in Components)
			{
				if (c is Transform || c.bDestroyed)
				{
					continue;
				}
				// Fields are copied shallowly, so references still point into the source
				// hierarchy, unlike Unity, which remaps them to the copies.
				Component Copy = (Component)c.CloneObject();
				Copy.Attach(Clone);
				Clone.Components.Add(Copy);
				if (EngineHost.ComponentAdded != null)
				{
					EngineHost.ComponentAdded(Copy);
				}
			}
			foreach (Transform Child in transform.Children.ToArray())
			{
				Child.gameObject.CloneInto(Clone.transform);
			}
			return Clone;
		}
	}
}
