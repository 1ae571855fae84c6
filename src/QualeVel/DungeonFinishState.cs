namespace QualeVel
{
	/// <summary>
	/// Outcome of a dungeon run.
	/// </summary>
	public enum DungeonFinishState
	{
		Won,
		Lost,
		Fled
	}
}
