namespace QualeVel.Parts
{
	/// <summary>
	/// Stage1 is the default value, since the first member is zero.
	/// </summary>
	public enum CouncilSequenceStage
	{
		Stage1,
		Stage2
	}
}
