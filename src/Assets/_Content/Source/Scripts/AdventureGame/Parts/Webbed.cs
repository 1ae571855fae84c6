/*
 * Wraps an actor in web. Apply idles it and raises its animation freeze count, and every Tick
 * marks it as having acted. Remove lowers the count and, if the actor is visible, bursts a copy of
 * the web overlay.
 */
using UnityEngine;
using System;
namespace QualeVel.Parts
{
	public class Webbed : Effect
	{
		public Webbed(int _Duration)
		{
			Duration = _Duration;
			Image = "AdventureUIAtlas1,Web";
			Overlay = "AdventureUIAtlas1,web_wrapped";
			Icon = "AdventureUIAtlas1,icon_webbed";
		}
		public override bool Apply (Actor Object)
		{
			Object.pPhysics.HurryWalk();
			Object.PlaySpriterTagAnimation("Animation_Idle");
			Object.FreezeAnimation++;
			return true;
		}
		public override void Remove (Actor Object)
		{
			if(Object.Visible)
			{
				float bd = 0f;
				if(Object.IsPlayer())
				{
					bd = 0.5f;
				}
				// The copy starts at the overlay's position, and for the player it is reparented
				// to the actor's GameObject at local z -10. After the delay it grows to 1.2, fades
				// over 0.5 seconds and gets a Temporary lasting 0.49.
				GameObject Overlay = UnityEngine.GameObject.Instantiate(OverlayObject);
				Overlay.transform.position = OverlayObject.transform.position;
				if(Object.IsPlayer())
				{
					Overlay.transform.parent = Object.GO.transform;
					Overlay.transform.localPosition = new Vector3(0,0,-10);
				}
				Object.After(bd, delegate() {
					if(Object.IsPlayer())
					{
						ViewEffects.ShakeCompass();
					}
					LeanTween.punchscale(Object.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0.25f,0.25f,0f), 0.3f);
					LeanTween.scale(Overlay, new Vector3(1.2f, 1.2f, 1f), 0.5f);
					LeanTween.alpha(Overlay, 0f, 0.5f);
					Overlay.AddComponent<Temporary>().Duration=0.49f;
				});
			}
			Object.FreezeAnimation--;
		}
		public override void Register (Actor Object)
		{
			
			
		}
		public override void Unregister (Actor Object)
		{
			
			
		}
		public override void Tick ()
		{
			Object.pPhysics.bActed = true;
			
		}
	}
}
