namespace QualeVel
{
	// A toggle that changes the bump attack; the plain one is the hero's basic melee.
	public class BaseMeleeAbility : BaseAdventuringAbility
	{
		public override string GetName()
		{
			return "Melee Attack";
		}

		public override string GetDescription()
		{
			return "Deals base damage to an enemy next to you.";
		}

		public override string GetCommand()
		{
			return "Melee";
		}

		/// <summary>
		/// Reports Melee, where BaseActivatedAbility reports Activated for the same query.
		/// </summary>
		public override BaseAdventuringAbilityType GetAbilityType()
		{
			return BaseAdventuringAbilityType.Melee;
		}
	}
}
