/*
 * Defines a line-shaped targeted ability with range 6 and radius 0. Its selection callback plays a
 * ground fire animation on each chosen square and attacks any combat object there with a damage
 * modifier of 2.
 */
using UnityEngine;

namespace QualeVel
{
    // Oxageddon: Fires a line of flames forward a small ways.
    // Costs 3 stamina.

    class ClassFarmerOxageddon : BaseTargetedAbility
    {
        public override string GetName() {
            return "Oxageddon";
        }

        public override string GetSprite() {
            return "FarmerAbilityAtlas,icon_skill_oxageddon";
        }

 
        public override int GetStaminaCost() {
            return 3;
        }
        public override int GetRadius() {
            return 0;
        }
        public override int GetRange() {
            return 6;
        }
        public override TargetedAbilityShape GetShape() {
            return TargetedAbilityShape.Line;
        }
        public override int GetDamageModifier() {
            return 2;
        }
        public override ViewTargetedAbility._OnSelected GetOnSelected() {
            // Animation delays step up by 0.1 s every three squares: the first three start at 0,
            // the next three at 0.1, and so on. Attacks happen immediately rather than when each
            // animation plays. Afterwards the player is marked as having acted, 3 stamina is
            // deducted and the Dungeon view is restored.
            return delegate (int x,int y){
                float Time = 0;
                int offset = 0;

                Player.PlaySound("Bull1");
                foreach (Vector2i Vector in ViewTargetedAbility.SelectedSquares) {
                    Cell C = Player.CurrentCell.ParentMap.GetCell(Vector.x,Vector.y);
		    C.PlayOneoffAnimation("spells/groundfire", Time, new Vector3(0, 0, -50), null, false);
			offset++;
		    if ( offset >= 3 ) {
			offset = 0;
		    	Time += .1f;
            	}
                    if (C.CombatObject != null) {
                        Player.pPhysics.AttackActor(this, C.CombatObject, GetDamageModifier());
                       
                    }
                }
                Player.pPhysics.bActed = true;
                AdventureController.Controller.Stamina -= GetStaminaCost();
                AdventureController.Controller.Views.SetView("Dungeon");
            };
        }
    }
}
