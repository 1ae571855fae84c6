namespace QualeVel.Parts
{
	// Advanced one step at a time by Tutorial1Manager.NextStage; Stage4a must come last, since no stage follows it.
	public enum Tutorial1Stage
	{
		Start,
		LookingGlass0,
		LookingGlass1,
		LookingGlass2,
		LookingGlass3,
		Dialog1,
		GoRight1,
		KillSlime1,
		GoRight2,
		KillSlime2,
		WaitForLevelUp,
		LookingGlass2_0,
		LookingGlass2_2,
		LookingGlass2_3,
		GoRight3,
		WaitForChest,
		WaitForEq,
		KillSlime3,
		GoRight4,
		KillSlime4,
		GoRight5,
		KillSlime5,
		GoRight6,
		Wait,
		AfterWait,
		EnterDoor,
		Stage4a
	}
}
