/*
 * Three named states in a plain enum; its default value is Normal.
 */
namespace QualeVel.Parts
{
	public enum BurrowSpawnPackState
	{
		Normal,
		Triggered,
		Burrowed
	}
}
