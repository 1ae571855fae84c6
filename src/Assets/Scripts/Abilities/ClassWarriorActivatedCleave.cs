/*
 * Warrior melee mode whose stamina cost falls with level.
 */
namespace QualeVel
{
	// Cleave: once activated, bumping an enemy hits every creature next to you (ActorPhysics, command "Cleave").
	class ClassWarriorActivatedCleave : BaseMeleeAbility
	{
		public override string GetName()
		{
			return "Cleave";
		}

		public override string GetID()
		{
			return "UA_W_Clv";
		}

		public override string GetCommand()
		{
			return "Cleave";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_cleave_highlight";
		}

		public override string GetDescription()
		{
			return "Press icon to use, then attack an enemy next to you.";
		}

		public override int GetStaminaCost()
		{
			// The inner Max treats levels below 1 as 1, and the outer Max keeps the cost from
			// going negative. Level 1 costs 2, level 2 costs 1, and level 3 or higher costs 0.
			return System.Math.Max(0, 3 - System.Math.Max(1, Level));
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Your attacks hit every enemy next to you, for 2 stamina.",
				"Cleaving costs 1 stamina.",
				"Cleaving costs no stamina.",
			};
		}
	}
}
