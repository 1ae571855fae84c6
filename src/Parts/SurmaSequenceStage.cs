namespace QualeVel.Parts
{
	/// <summary>
	/// Uninitililzed is 0, so it is the default for an unassigned value.
	/// </summary>
	public enum SurmaSequenceStage
	{
		Uninitililzed,
		Stage1
	}
}
