/*
 * Vampire melee ability defined only by its settings: command, icon, a stamina cost of 1 and a
 * damage bonus that grows with level. It has no activation code of its own.
 */
namespace QualeVel
{
	// Drain Life: once activated, bumping an enemy bites it and heals you (ActorPhysics, command "VampireBite").
	class ClassVampireAbilityDrainLife : BaseMeleeAbility
	{
		public override string GetName()
		{
			return "Drain Life";
		}

		public override string GetID()
		{
			return "UA_V_DL";
		}

		public override string GetCommand()
		{
			return "VampireBite";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_drain_life_highlight";
		}

		public override string GetDescription()
		{
			return "Press icon to use, then attack an enemy next to you.";
		}

		public override int GetStaminaCost()
		{
			return 1;
		}

		/// <summary>
		/// Level 1 gives 0, level 2 gives 1 and level 3 gives 2.
		/// </summary>
		public override int GetDamageModifier()
		{
			return Level - 1;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Bite an enemy next to you and heal 2 HP.",
				"The bite deals 1 extra damage.",
				"The bite deals 2 extra damage.",
			};
		}
	}
}
