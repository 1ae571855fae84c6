/*
 * Defines an ultimate ability costing 3 stamina that sets the player's health to the Combat part's
 * maximum. When Level is 2 or more it first raises that maximum by 30, once per instance, and then
 * plays a sound and an animation.
 */
using UnityEngine;

namespace QualeVel
{
    class ClassFarmerCornucopia : BaseActivatedAbility
    {
        /// <summary>
        /// Limits the 30 max-health bonus to a single application per instance; later uses only
        /// refill health.
        /// </summary>
        public bool bAddedExtra = false;
        public ClassFarmerCornucopia() {
            bUltimate = true;
        }
        public override string GetName()
        {
            return "Cornucopia";
        }
        public override string GetID()
        {
            return "UA_F_Cor";
        }
        public override string GetDescription()
        {
            return "Press icon to use.";
        }
        public override string GetSprite()
        {
            return "FarmerAbilityAtlas,icon_skill_horn_of_plenty_highlight";
        }
        public override string GetCommand()
        {
            return "Cornucopia";
        }
        public override int GetStaminaCost() {
            return 3;
        }
	    public override string[] GetLevelTextLines()
	    {
		    return new string[] {
			    "Heal to full HP.", //Base ability
			    "Heal to full HP and gain 30 bonus HP.", //One upgrade.
		    };
	    }

        public override string GetLevelText()
        {
            if (Level == 0)
            {
                return "Heal to full HP";
            }
            else if (Level == 1)
            {
                return "Heal to full HP..\n" +
                    "\n" +
                    "Next level:\n" +
                    "30 bonus hp.";
            }
            else if (Level == 2)
            {
                return "Heal to full HP and gain 30 bonus HP.";
            }
            else
            {
                return "Heals you to full hp.";
            }
        }

        public override bool OnActivated()
        {
        if ( bAddedExtra == false && Level >= 2 ) {
            bAddedExtra = true;
            Player.GetPart<QualeVel.Parts.Combat>()._MaxHealth += 30;
        }
	    // Health is set after the bonus, so the first use at Level 2 fills the new maximum too: a
	    // maximum of 100 becomes 130, and health becomes 130.
	    Player.GetPart<QualeVel.Parts.Combat>().Health = Player.GetPart<QualeVel.Parts.Combat>()._MaxHealth;
        AdventureController.Controller.Stamina -= GetStaminaCost();
        Player.PlaySound("WindChimes1");
        Player.PlaySpriterAnimation("blockhead/farmer_cornucopia");
        // Returns false once the heal and the stamina cost have been applied.
        return false;
        }
    }
}
