/*
 * Defines a targeted ability that throws a pumpkin at a chosen square within range 6; the
 * explosion hits each non-player combat object in the cells within radius 1 of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QualeVel
{
    class ClassFarmerPumpkinThrow : BaseTargetedAbility
    {
        public override string GetName() {
            return "Pumpkin Bomb";
        }
        public override string GetID()
        {
        return "UA_A_FA";
        }
        public override string GetCommand() {
            return "PumpkinThrow";
        }
        public override string GetSprite() {
            return "FarmerAbilityAtlas,icon_skill_pumpkin_bomb_highlight";
        }
        public override int GetStaminaCost() {
            return 2;
        }
        public override int GetRadius() {
            return 1;
        }
        public override int GetRange() {
            return 6;
        }
        public override TargetedAbilityShape GetShape() {
            return TargetedAbilityShape.Square;
        }

        public override int GetDamageModifier() {
            return 0;
        }
	/// <summary>
	/// Places a new "Object" actor at the target cell carrying an AnimationOneshot part; the damage
	/// lives in the callback given to that part, not in this method. The Affected list keeps each
	/// actor once, even if it shows up in more than one nearby cell. The player's throw animation
	/// callback then starts the explosion animation on that actor, plays a sound and fires
	/// AfterPumpkinBomb with the target cell.
	/// </summary>
	public static void Bomb(int x, int y, Actor Player, BaseTargetedAbility Ability) {
		Actor A = ActorFactory.Factory.CreateObject("Object");
		A.AddPart(new Parts.AnimationOneshot(()=>{
		    List<Actor> Affected = new List<Actor>();
		    foreach (Cell C in AdventureController.Controller.CurrentMap.Cells[x, y].GetAdjacentCells(Ability.GetRadius(), false))
		    {
		    	if (C.CombatObject != null && C.CombatObject.IsPlayer() == false && Affected.Contains(C.CombatObject) == false)
		    	{
		    	    Affected.Add(C.CombatObject);
		    	}
		    }
		    foreach (Actor B in Affected)
		    {
			int Modifier = 0;
			if (Ability != null) {
				Modifier = Ability.GetDamageModifier();
			}
			Player.pPhysics.AttackActor(Ability, B, Modifier);
		    }

		    AdventureController.Controller.Views.SetView("Dungeon");
		}));
		AdventureController.Controller.CurrentMap.Cells[x, y].AddActor(A);
		Player.pPhysics.Skeleton.PlaySpriterAnimation("blockhead/throw",()=>{
		    A.PlaySpriterAnimation("blockhead/pumpkin/pumkin splosion");
			Player.PlaySound("Bang");
		    Player.FireEvent(new ActorEvent("AfterPumpkinBomb","Cell", AdventureController.Controller.CurrentMap.Cells[x, y])); });
		Player.WaitForAnimationIdle();
	}
        public override ViewTargetedAbility._OnSelected GetOnSelected()
        {
            return delegate (int x, int y) {
		// The acted flag and a fixed 2 stamina cost are applied right after Bomb returns.
		Bomb(x, y, Player, this);
		    
                Player.pPhysics.bActed = true;
                AdventureController.Controller.Stamina -= 2;
            };
        }
    }
}
