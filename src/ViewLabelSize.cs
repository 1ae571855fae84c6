namespace QualeVel
{
	public enum ViewLabelSize
	{
		Tiny,
		Smaller,
		Small,
		Medium,
		Menu,
		FormLabelLarge = Medium,
		FormLabelMedium = Small
	}
}
