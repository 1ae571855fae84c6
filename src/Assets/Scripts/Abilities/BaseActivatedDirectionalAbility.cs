namespace QualeVel
{
	// Clicking selects it; the next direction pressed reaches OnBeforeMove.
	public abstract class BaseActivatedDirectionalAbility : BaseAdventuringAbility
	{
		public override BaseAdventuringAbilityType GetAbilityType()
		{
			return BaseAdventuringAbilityType.Directional;
		}

		public override string GetDescription()
		{
			return "Press icon to use, then press arrow to choose direction.";
		}
	}
}
