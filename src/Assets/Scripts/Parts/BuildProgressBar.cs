/*
 * Refreshes an actor's build progress bar every frame and removes the part once Rules says the
 * building is no longer being built; Unregister then hides the bar.
 */
using System;
using UnityEngine;

namespace QualeVel.Parts
{
	public class BuildProgressBar : IPart
	{
		public BuildProgressBar()
		{
		}

		public override void Update()
		{
			string ID = ParentObject.ID;
			if (!Rules.BuildingBeingBuilt(ID))
			{
				ParentObject.RemovePart(this);
				return;
			}

			long Remaining = Math.Max(0, Rules.BuildBuiltSecondsRemaining(ID));
			int BuildTime = Convert.ToInt32(ParentObject.GetBlueprint().GetTag("BuildTime", "0"));
			// For example, BuildTime 100 with 25 seconds remaining gives 0.75; a BuildTime of zero
			// shows a full bar.
			float Percent = BuildTime > 0 ? 1f - (float)Remaining / BuildTime : 1f;
			string Text = "Complete!";
			if (Remaining > 0)
			{
				TimeSpan T = TimeSpan.FromSeconds(Remaining);
				// Hours do not wrap at 24, so 90000 seconds shows as 25:00:00.
				Text = String.Format("{0}:{1:00}:{2:00}", (int)T.TotalHours, T.Minutes, T.Seconds);
			}
			JobProgressBar.ShowBar(ParentObject, Percent, Text);
		}

		public override void Unregister(Actor Object)
		{
			JobProgressBar.HideBar(Object);
		}
	}
}
