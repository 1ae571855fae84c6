/*
 * Defines a part that raises the shared Brain.Rage counter by one when its object is created and
 * lowers it when "Destroyed" arrives. It destroys the object after Tick player turns, 3 by
 * default.
 */
using System;
using UnityEngine;
using QualeVel.Parts;

namespace QualeVel.Parts
{
    public class Ragecrow : IPart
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
			    Brain.Rage+=1;
			    return true;
		    }
		    if ( E.ID == "Destroyed") {
			    Brain.Rage--;
			    return true;
		    }
		    if ( E.ID == "BeforeBeginPlayerTurn") {
				Tick--;
				if (Tick <= 0) {
					ParentObject.Destroy();
				}
		    }
		    return true;
	    }
    }

}
