/*
 * Defines a part that raises Brain.Scary by one when its object is created, lowers it on
 * "Destroyed", and shows a countdown number on a text bone above the object. Each
 * BeforeBeginPlayerTurn lowers Tick, which starts at 3, and updates the number; the object is
 * destroyed when Tick reaches zero.
 */
using System;
using UnityEngine;
using QualeVel.Parts;

namespace QualeVel.Parts
{
    public class Scarecrow : IPart
    {
	public int Tick = 3;
	    public override void Register(Actor Object)
	    {
		    Object.RegisterPartEvent(this, "BeforeBeginPlayerTurn");
		    Object.RegisterPartEvent(this, "ObjectCreated");
		    Object.RegisterPartEvent(this, "Destroyed");
	    }
	    public override void Unregister(Actor Object) {
	    }
	    public override bool FireEvent(ActorEvent E)
	    {
		    if ( E.ID == "ObjectCreated") {
				ParentObject.pPhysics.Skeleton.AddNamedBone("EffectText", AssetManager.TinyFontInstance, true).Offset = new Vector3(12, 62, -102);
				ParentObject.pPhysics.Skeleton.NamedBones["EffectText"].BoneObject.GetComponent<exSpriteFont>().text = Tick.ToString();
				ParentObject.pPhysics.Skeleton.NamedBones["EffectText"].BoneObject.GetComponent<exSpriteFont>().ppfScale = new Vector2(0.9f, 0.9f);
				Brain.Scary += 1;
			    return true;
		    }
		    if ( E.ID == "Destroyed") {
			    Brain.Scary--;
			    return true;
		    }
			if (E.ID == "BeforeBeginPlayerTurn") {
				Tick--;
				// The object is also destroyed if the text bone or its font component is gone, so
				// the text update in the else branch runs only when both exist.
				if (Tick <= 0 || ParentObject.pPhysics.Skeleton.NamedBones["EffectText"].BoneObject == null || ParentObject.pPhysics.Skeleton.NamedBones["EffectText"].BoneObject.GetComponent<exSpriteFont>() == null) {
					ParentObject.Destroy();
				} else {
					ParentObject.pPhysics.Skeleton.NamedBones["EffectText"].BoneObject.GetComponent<exSpriteFont>().text = Tick.ToString();
				}
				
			}
		    return true;
	    }
    }
}
