/*
 * Update counts Delay down by frame time. Once it reaches zero, Update flips the skeleton if asked
 * and starts the animation, one time only. Completion is then handled through the
 * SpriterAnimationComplete event registered in Register.
 */
using System;
using UnityEngine;

namespace QualeVel.Parts
{
	// Plays one animation on its actor (after Delay seconds) and, when it completes, runs After and destroys the actor unless bHold.
	public class AnimationOneshot : IPart
	{
		public string Animation;
		public float Delay;
		public Action After;
		public bool bHold;
		public bool bFlip;
		/// <summary>
		/// Completion events that arrive before the animation has started are ignored.
		/// </summary>
		public bool bStarted;

		public AnimationOneshot(string _Animation, float _Delay, Action _After, bool _bHold, bool _bFlip)
		{
			Animation = _Animation;
			Delay = _Delay;
			After = _After;
			bHold = _bHold;
			bFlip = _bFlip;
		}

		// The caller plays the animation itself.
		public AnimationOneshot(Action _After)
		{
			After = _After;
			bStarted = true;
		}

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "SpriterAnimationComplete");
		}

		public override void Update()
		{
			if (bStarted || ParentObject == null || ParentObject.bDestroyed)
			{
				return;
			}
			if (Delay > 0.0f)
			{
				Delay -= Time.deltaTime;
				return;
			}
			bStarted = true;
			if (bFlip)
			{
				ParentObject.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
			}
			ParentObject.PlaySpriterAnimation(Animation);
		}

		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "SpriterAnimationComplete" && bStarted)
			{
				if (After != null)
				{
					// After is cleared before it is invoked, so a repeated completion event cannot
					// run it a second time.
					Action Then = After;
					After = null;
					Then();
				}
				// Checking bDestroyed keeps an actor that is already destroyed from being
				// destroyed again.
				if (!bHold && !ParentObject.bDestroyed)
				{
					ParentObject.Destroy();
				}
			}
			return true;
		}
	}
}
