/*
 * Two effects that show a ShieldWall bone animation on the actor while active. TemporaryShielded
 * lasts until its duration or hit count runs out. Shielded has a forced duration that an
 * ArmormodShieldy part can renew on ShieldProc events. Both create the bone only if it is missing,
 * and destroy it on removal before calling base Remove.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
namespace QualeVel.Parts
{
	public class TemporaryShielded : Effect
	{
		public float DamageReturn;
		public int Hits=1;
		public TemporaryShielded(int _Duration, int _Hits, float _DamageReturn = 0)
		{
			Hits=_Hits;
			DamageReturn = _DamageReturn;
			Duration = _Duration;
			Image = "FarmerAbilityAtlas,icon_skill_shield_wall_highlight";
		}		
		public override void Register (Actor Object)
		{
			Object.RegisterEffectEvent(this, "TemporaryShieldHit");
		}
		public override void Unregister (Actor Object)
		{
			Object.UnregisterEffectEvent(this, "TemporaryShieldHit");
		}
		public override bool FireEvent (ActorEvent E)
		{
			if(E.ID == "TemporaryShieldHit")
			{
				// Each TemporaryShieldHit uses one hit. With Hits 2 the second hit zeroes
				// Duration, and any further hit leaves it at zero.
				Hits--;
				if(Hits<=0)
				{
					Duration=0;
				}
			}
			
			return true;
		}
		public override bool Apply (Actor Object)
		{
			if(!Object.pPhysics.Skeleton.HasNamedBone("ShieldWall"))
			{
				Object.pPhysics.Skeleton.PlaySpriterAnimationOnNamedBone("ShieldWall", "blockhead/shield_idle");
				// The bone sits 78 units up and at -100 on z relative to the skeleton.
				Object.pPhysics.Skeleton.NamedBones["ShieldWall"].Offset = new Vector3(0,78,-100);
			}
			return true;
		}
		public override void Remove (Actor Object)
		{
			if(Object.pPhysics.Skeleton.HasNamedBone("ShieldWall"))
			{
				Object.pPhysics.Skeleton.DestroyNamedBone("ShieldWall");
			}
			base.Remove (Object);
		}
	}
	public class Shielded : Effect
	{	
		public float DamageReturn;
		public Shielded(int _Duration, float _DamageReturn)
		{
			bForceDuration = true;
			DamageReturn = _DamageReturn;
			Duration = _Duration;
			Image = "FarmerAbilityAtlas,icon_skill_shield_wall_highlight";
		}
		public override bool Apply (Actor Object)
		{
			if(!Object.pPhysics.Skeleton.HasNamedBone("ShieldWall"))
			{
				Object.pPhysics.Skeleton.PlaySpriterAnimationOnNamedBone("ShieldWall", "blockhead/shield_idle");
				Object.pPhysics.Skeleton.NamedBones["ShieldWall"].Offset = new Vector3(0,78,-100);
			}
			return true;
		}
		public override void Remove (Actor Object)
		{
			if(Object.pPhysics.Skeleton.HasNamedBone("ShieldWall"))
			{
				Object.pPhysics.Skeleton.DestroyNamedBone("ShieldWall");
			}
			base.Remove (Object);
		}
		public override bool FireEvent (ActorEvent E)
		{
			if(E.ID == "ShieldProc")
			{
				if(Object.HasPart("ArmormodShieldy"))
				{
					// A 1–100 roll of 10 or less renews the shield. Duration becomes the
					// ShieldWall duration for the player class's ability level, plus one.
					if(Rules.Random(1,100)<=10)
					{
						Object.PlaySound("WarriorShield");
						Object.PlaySpriterAnimation("blockhead/shield_wall_appear", delegate() { });
						Duration = ClassWarriorShieldWall.GetDuration(AdventureController.Controller.PlayerClass.AbilitiesByCommand["ShieldWall"].Level)+1;
					}
				}
			}
			return true;
		}
	}
}
