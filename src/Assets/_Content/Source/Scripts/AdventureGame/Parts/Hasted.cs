/*
 * A timed effect holding HasteRate (default 2) and iUsed; it sets only its duration, image and
 * icon.
 */
using UnityEngine;
namespace QualeVel.Parts
{
	public class Hasted : Effect
	{
		public int iUsed;
		public int HasteRate = 2;
		public Hasted(int _Duration)
		{
			
			Duration = _Duration;
			Image = "AdventureUIAtlas1,icon_feet";
			Icon = "AdventureUIAtlas1,icon_haste";
		}
	}
}
