/*
 * Shows a live counter for each resource in Rules.Resources and sizes itself to fit them.
 */
using UnityEngine;

namespace QualeVel
{
	class TownResourceControl : ViewControl
	{
		public TownResourceControl(ViewControlAnchor _Anchor, Vector3 _Offset)
		{
			Anchor = _Anchor;
			Offset = _Offset;
		}

		// One live counter per town resource, stacked downwards
		public override void Create()
		{
			float Y = 0;
			foreach (string Resource in Rules.Resources)
			{
				ViewControl Counter = AddChild("Resource:" + Resource, new ViewAdventureResource(Resource, ViewControlAnchor.TopRight, new Vector3(-10, Y - 10, -1)));
				Width = Mathf.Max(Width, Counter.Width + 20);
				// Counters are 4 apart: two counters 30 high are placed at -10 and -44, leaving Y
				// at -68 and Height at 88.
				Y -= Counter.Height + 4;
			}
			Height = -Y + 20;
		}
	}
}
