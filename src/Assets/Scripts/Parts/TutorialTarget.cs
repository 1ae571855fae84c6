/*
 * Keeps a yellow tutorial arrow over its actor on every update, and deletes it on unregister.
 */
using System;
using UnityEngine;

namespace QualeVel.Parts
{
	public class TutorialTarget : IPart
	{
		public TutorialTarget()
		{
		}

		public override void Update()
		{
			ParentObject.AddYellowTutorialArrow(new Vector3(0, 200, -50));
		}

		public override void Unregister(Actor Object)
		{
			Object.DeleteYellowTutorialArrow();
		}
	}
}
