namespace QualeVel
{
	/// <summary>
	/// Nine attachment points: top, middle and bottom rows, each with left, centre and right
	/// columns.
	/// </summary>
	public enum ViewControlAnchor
	{
		TopLeft,
		TopCenter,
		TopRight,
		MidLeft,
		MidCenter,
		MidRight,
		BotLeft,
		BotCenter,
		BotRight
	}
}
