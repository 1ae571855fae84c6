namespace QualeVel.Parts
{
	/// <summary>
	/// Members take values 0, 1 and 2 by position; reordering renumbers them.
	/// </summary>
	public enum FogLayerType
	{
		FogOfWar,
		Darkness,
		Clouds
	}
}
