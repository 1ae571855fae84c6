/*
 * A part that draws the progress of the JobStatus in Job over its actor on every Update. It
 * removes itself once the job is complete or cancelled, and Unregister takes the bar down. ShowBar
 * and HideBar are static and take the actor, so they work on any actor's skeleton. The bar is
 * three named skeleton bones, made on first use and destroyed together.
 */
using System;
using UnityEngine;

namespace QualeVel.Parts
{
	public class JobProgressBar : IPart
	{
		public JobStatus Job;

		public JobProgressBar()
		{
		}

		public override void Update()
		{
			// Nothing is drawn until a job is assigned.
			if (Job == null)
			{
				return;
			}
			if (Job.Complete || Job.Cancelled)
			{
				ParentObject.RemovePart(this);
				// The part is no longer attached after RemovePart, so nothing further runs this
				// frame.
				return;
			}
			ShowBar(ParentObject, Job.PercentComplete, Job.TimeRemaining);
		}

		public override void Unregister(Actor Object)
		{
			HideBar(Object);
		}

		// A backplate, a fill scaled to the fraction done, and the time left, floating over the building
		public static void ShowBar(Actor A, float Percent, string Text)
		{
			Skeleton Skeleton = A.pPhysics.Skeleton;
			// Only the backplate's name is checked. The three bones are created together and later
			// destroyed together, so one check stands for all of them.
			if (!Skeleton.HasNamedBone("ProgressBar"))
			{
				Skeleton.AddNamedBone("ProgressBar", SpriteManager.Instance.CreateSprite("TownUIAtlas1,resources_background", exPlane.Anchor.MidCenter, false), false).bFlippable = false;
				Skeleton.NamedBones["ProgressBar"].Offset = new Vector3(0, 150, -20);
				Skeleton.AddNamedBone("ProgressBarFill", SpriteManager.Instance.CreateSprite("TownUIAtlas1,top_bar_middle", exPlane.Anchor.MidLeft, false), false).bFlippable = false;
				// The fill is anchored mid-left at x -80, so scaling x grows it rightward from the
				// left edge.
				Skeleton.NamedBones["ProgressBarFill"].Offset = new Vector3(-80, 150, -21);
				Skeleton.AddNamedBone("ProgressBarText", AssetManager.SmallFontInstance, false).bFlippable = false;
				Skeleton.NamedBones["ProgressBarText"].Offset = new Vector3(0, 150, -22);
			}
			// A Percent of 0.25 gives a quarter-width fill. 1.3 is clamped to full width and -0.2
			// to none.
			Skeleton.NamedBones["ProgressBarFill"].BoneObject.transform.localScale = new Vector3(Mathf.Clamp(Percent, 0f, 1f), 1, 1);
			exSpriteFont Font = Skeleton.NamedBones["ProgressBarText"].BoneObject.GetComponent<exSpriteFont>();
			// The font is committed only when the text changes, not on every frame.
			if (Font.text != Text)
			{
				Font.text = Text;
				Font.Commit();
			}
		}

		public static void HideBar(Actor A)
		{
			Skeleton Skeleton = A.pPhysics.Skeleton;
			Skeleton.DestroyNamedBone("ProgressBar");
			Skeleton.DestroyNamedBone("ProgressBarFill");
			Skeleton.DestroyNamedBone("ProgressBarText");
		}
	}
}
