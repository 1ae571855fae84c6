/*
 * Two flip states for a skeleton animation; the default value is Unflipped.
 */
namespace QualeVel
{
	public enum SkeletonAnimationFlipSetting
	{
		Unflipped,
		Flipped
	}
}
