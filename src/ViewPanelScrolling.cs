namespace QualeVel
{
	public enum ViewPanelScrolling
	{
		Neither,
		Horizontal,
		Vertical,
		Both
	}
}
