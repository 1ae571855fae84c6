/*
 * Two poison effects that subtract Damage (default 2) straight from the actor's Combat health.
 * Poisoned does this on each Tick after its first, and EOTPoisoned does it once at the actor's
 * EndTurn event.
 */
using UnityEngine;
using System;

namespace QualeVel.Parts
{
	public class Poisoned : Effect
	{
		public bool bReady = false;
		public int Damage = 2;
		public Poisoned(int _Duration)
		{
			Duration = _Duration;
			Image = "AdventureUIAtlas1,poison";
			Overlay = "AdventureUIAtlas1,poison";
		}
		public Poisoned(int _Duration, int _Damage)
		{
			Duration = _Duration;
			Damage = _Damage;
			Image = "AdventureUIAtlas1,poison";
			Overlay = "AdventureUIAtlas1,poison";
		}
		public override void Register (Actor Object)
		{
			
		}
		public override void Unregister (Actor Object)
		{
			
		}
		/// <summary>
		/// The first Tick only sets bReady. For example, if Tick runs three times with Damage 2,
		/// the actor loses 4 health.
		/// </summary>
		public override void Tick ()
		{
			if(bReady)
			{
				Object.GetPart<Combat>().Health-=Damage;
			}
			if(!bReady)
			{
				bReady=true;
			}
		}
		public override bool FireEvent (ActorEvent E)
		{
			return true;
		}
	}
	public class EOTPoisoned : Effect
	{
		public int Damage = 2;
		public EOTPoisoned(int _Duration)
		{
			Duration = _Duration;
			Image = "AdventureUIAtlas1,poison";
			Overlay = "AdventureUIAtlas1,poison";
		}
		public EOTPoisoned(int _Duration, int _Damage)
		{
			Duration = _Duration;
			Damage = _Damage;
			Image = "AdventureUIAtlas1,poison";
			Overlay = "AdventureUIAtlas1,poison";
		}
		public override void Register (Actor Object)
		{
			Object.RegisterEffectEvent(this, "EndTurn");
		}
		public override void Unregister (Actor Object)
		{
			Object.UnregisterEffectEvent(this, "EndTurn");
		}
		public override void Tick ()
		{
			
		}
		public override bool FireEvent (ActorEvent E)
		{
			if(E.ID == "EndTurn")
			{
				Object.GetPart<Combat>().Health-=Damage;
				// Duration is zeroed after the first EndTurn hit, whatever it started at.
				Duration=0;
			}
			return true;
		}
	}
}
