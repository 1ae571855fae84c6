/*
 * Holds a Damage roll string, "0" by default, which BlueSlimePuddle rolls from its own actor.
 */
namespace QualeVel.Parts
{
	public class Slime : IPart
	{
		public string Damage = "0";
		public Slime()
		{
		}
	}
}
