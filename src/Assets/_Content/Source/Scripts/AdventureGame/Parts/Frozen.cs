/*
 * Freezes an actor in an ice block. Apply sizes the overlay to the actor, idles it and raises its
 * animation freeze count. Tick keeps its Brain untriggered and swaps in a cracked sprite near the
 * end. Remove shatters the ice with particles, sound and a delayed bounce. The FreezeAnimation
 * increment in Apply and the decrement in Remove must stay paired.
 */
using UnityEngine;
using System;
namespace QualeVel.Parts
{
	public class Frozen : Effect
	{
		public Frozen(int _Duration)
		{
			bUseScale = false;
			Duration = _Duration;
			Image = "blockhead_animation,iceblock";
			Overlay = "blockhead_animation,iceblock";
			Icon = "AdventureUIAtlas1,icon_frozen";
			OverlayOffset = new Vector3(0,-40,0);
		}
	
		public override bool Apply (Actor Object)
		{
			Object.SetLongProperty("WasFrozen", 1);
			
			if(Object.HasTag("IceblockSize"))
			{
				// The IceblockSize tag is appended to the sprite name. A value containing "_large"
				// lifts the overlay to y -62, one containing "_xlarge" lifts it to y -108, and
				// other values keep -40.
				Overlay = "blockhead_animation,iceblock"+Object.GetBlueprint().GetTag("IceblockSize",String.Empty);
				if(Overlay.Contains("_large"))
				{
					OverlayOffset = new Vector3(0,-40-22,0);
				}
				if(Overlay.Contains("_xlarge"))
				{
					OverlayOffset = new Vector3(0,-40-68,0);
				}
			}
			// A Brain that was triggered is put back to idle before bTriggered is cleared;
			// ChargeDelay is reset to 1 here and again on every Tick.
			if(Object.HasPart("Brain") && Object.GetPart<Brain>().bTriggered)
			{
				Object.PlaySpriterTagAnimation("Animation_Idle");
			}
			if(Object.HasPart("Brain"))
			{
				Object.GetPart<Brain>().bTriggered=false;
			}
			if(Object.HasPart("Brain"))
			{
				Object.GetPart<Brain>().ChargeDelay=1;
			}
			// Actors larger than size 1 have Duration overwritten to 3, whatever duration was
			// requested.
			if(Object.pPhysics.Size>1)
			{
				Duration = 3;
			}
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
				// Six shards, two of each of three sprites, launch from the cell centre offset
				// -300 on z. Each gets a random angle of 45–135, a speed of 200–500, a random spin
				// and a downward pull of 800.
				QualeVel.Particles.ParticleManager.AddProjectile("AdventureUIAtlas1,iceshard1", Object.CurrentCell.Center+new Vector3(0,0,-300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0,-800,0), 1.0f, Rules.Random(1, 720), 1.0f);
				QualeVel.Particles.ParticleManager.AddProjectile("AdventureUIAtlas1,iceshard1", Object.CurrentCell.Center+new Vector3(0,0,-300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0,-800,0), 1.0f, Rules.Random(1, 720), 1.0f);
				QualeVel.Particles.ParticleManager.AddProjectile("AdventureUIAtlas1,iceshard2", Object.CurrentCell.Center+new Vector3(0,0,-300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0,-800,0), 1.0f, Rules.Random(1, 720), 1.0f);
				QualeVel.Particles.ParticleManager.AddProjectile("AdventureUIAtlas1,iceshard2", Object.CurrentCell.Center+new Vector3(0,0,-300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0,-800,0), 1.0f, Rules.Random(1, 720), 1.0f);
				QualeVel.Particles.ParticleManager.AddProjectile("AdventureUIAtlas1,iceshard3", Object.CurrentCell.Center+new Vector3(0,0,-300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0,-800,0), 1.0f, Rules.Random(1, 720), 1.0f);
				QualeVel.Particles.ParticleManager.AddProjectile("AdventureUIAtlas1,iceshard3", Object.CurrentCell.Center+new Vector3(0,0,-300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0,-800,0), 1.0f, Rules.Random(1, 720), 1.0f);
				SoundManager.PlaySound("Shatter");
				// The player's bounce and compass shake wait 0.5 seconds; other actors react at
				// once.
				Object.After(bd, delegate() {
					if(Object.IsPlayer())
					{
						ViewEffects.ShakeCompass();
					}
					LeanTween.punchscale(Object.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0.25f,0.25f,0f), 0.3f);
					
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
		/// <summary>
		/// Repeats the Brain reset each tick. At Duration 2 or less the overlay becomes the cracked
		/// variant, using the same size offsets as Apply. While Duration exceeds 1, bActed is set
		/// so the frozen actor counts as having acted.
		/// </summary>
		public override void Tick ()
		{
			if(Object.HasPart("Brain"))
			{
				if(Object.GetPart<Brain>().bTriggered)
				{
					Object.PlaySpriterTagAnimation("Animation_Idle");
				}
				Object.GetPart<Brain>().bTriggered=false;
			}
			if(Object.HasPart("Brain"))
			{
				Object.GetPart<Brain>().ChargeDelay=1;
			}
			if(Duration<=2)
			{
				string anim = "blockhead_animation,iceblockcracked";
				if(Object.HasTag("IceblockSize"))
				{
					anim = "blockhead_animation,iceblock"+Object.GetBlueprint().GetTag("IceblockSize",String.Empty)+"cracked";
					if(anim.Contains("_large"))
					{
						OverlayOffset = new Vector3(0,-40-22,0);
					}
					if(anim.Contains("_xlarge"))
					{
						OverlayOffset = new Vector3(0,-40-68,0);
					}
				}
				SpriteManager.Instance.SetSprite(OverlayObject, anim);
			}
			if(Duration>1)
			{
				Object.pPhysics.bActed = true;
			}
			
		}
	}
}
