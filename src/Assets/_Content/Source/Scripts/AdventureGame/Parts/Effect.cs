/*
 * Base for timed effects on an actor, holding duration, images and overlay settings; each hook is
 * empty by default, with Apply and FireEvent returning true, so a subclass overrides only what it
 * needs. Register and Unregister pair up to hook actor events that FireEvent then handles.
 */
using UnityEngine;

namespace QualeVel
{
	public abstract class Effect
	{
		public Actor Object;
		public int Duration;
		public string Image;
		public string Icon;
		public string Overlay;
		public Vector3 OverlayOffset = new Vector3(0f, 0f, 0f);
		public GameObject OverlayObject;
		public bool bUseScale = true;
		public bool bForceDuration;
		public int nEffect = -1;

		// Effects are looked up by name (HasEffect("Hasted")), so the name is the class name.
		public virtual string DisplayName
		{
			get
			{
				return GetType().Name;
			}
		}

		public virtual bool Apply(Actor Object)
		{
			return true;
		}

		public virtual void Remove(Actor Object)
		{
		}

		public virtual void Register(Actor Object)
		{
		}

		public virtual void Unregister(Actor Object)
		{
		}

		public virtual bool FireEvent(ActorEvent E)
		{
			return true;
		}

		public virtual void Tick()
		{
		}
	}
}
