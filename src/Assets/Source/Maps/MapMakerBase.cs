/*
 * Empty abstract base class with only a parameterless constructor.
 */
namespace QualeVel.MapMaker
{
	public abstract class MapMakerBase
	{
		public MapMakerBase()
		{
		}
	}
}
