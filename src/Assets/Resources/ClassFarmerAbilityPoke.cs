/*
 * Defines a melee pitchfork ability costing 1 stamina, whose damage modifier depends on whether it
 * is the selected ability.
 */
using UnityEngine;

namespace QualeVel
{
    class ClassFarmerAbilityPoke : BaseMeleeAbility
	{
        public override string GetName()
        {
            return "Pitchfork Poke";
        }
        public override string GetCommand()
        {
        return "PitchforkPoke";
        }
        public override string GetSprite() {
        return "FarmerAbilityAtlas,icon_skill_pitchfork_double_highlight";
        }

        public override BaseAdventuringAbilityType GetAbilityType()
        {
            return BaseAdventuringAbilityType.Melee;
        }

        public override int GetDamageModifier() {
	        // Adds 2 only while this ability is selected; otherwise the modifier is 0.
	        if (IsSelected){
		        return 2;
	        }
	        return 0;
        }
        public override int GetStaminaCost()
        {
            return 1;
        }
	}
}
