/*
 * Gives ScrollDir.None as another name for ViewPanelScrolling.Neither.
 */
namespace QualeVel
{
	public static class ScrollDir
	{
		public const ViewPanelScrolling None = ViewPanelScrolling.Neither;
	}
}
