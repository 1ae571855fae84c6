/*
 * Holds Building and Class names. IPart.LoadBlueprint can fill them, and Building's radial menu
 * reads them.
 */
using System;

namespace QualeVel.Parts
{
	public class ClassBuilding : IPart
	{
		public string Building = string.Empty;
		public string Class = string.Empty;

		public ClassBuilding()
		{
		}
	}
}
