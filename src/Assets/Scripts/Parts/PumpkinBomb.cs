/*
 * A planted pumpkin arms itself on the "Placed" event. When a hostile, non-player actor with a
 * Combat part enters its cell, it bursts. Burst first collects the non-player combat actors in the
 * surrounding cells. It then spawns a one-shot blast animation, plays the bang and destroys the
 * pumpkin. Afterwards the living player attacks each collected actor using the class's PumpkinBomb
 * ability and its damage modifier. Finally it fires "AfterPumpkinBomb" on the player with the
 * center cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel.Parts
{
	// A planted pumpkin (ClassFarmerPumpkinBomb): bursts in a 3x3 area when an enemy steps onto it.
	public class PumpkinBomb : IPart
	{
		public bool bPlaced;
		public bool bBurst;

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "Placed");
			Object.RegisterPartEvent(this, "ActorEnteredCell");
		}

		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "Placed")
			{
				bPlaced = true;
				return true;
			}
			if (E.ID == "ActorEnteredCell")
			{
				Actor Stepper = E.GetParameter("Actor") as Actor;
				// A step before the pumpkin is placed, by the player, or by a non-combat or
				// friendly actor, does nothing.
				if (bPlaced && Stepper != null && !Stepper.IsPlayer() && Stepper.HasPart("Combat") && Stepper.IsHostile())
				{
					Burst();
				}
				return true;
			}
			return true;
		}

		public void Burst()
		{
			if (bBurst || ParentObject == null || ParentObject.bDestroyed || ParentObject.CurrentCell == null)
			{
				return;
			}
			// The flag is set before anything else, so a second call while this burst is running
			// returns at once.
			bBurst = true;

			Cell Center = ParentObject.CurrentCell;
			BaseAdventuringAbility Ability = null;
			if (AdventureController.Controller != null && AdventureController.Controller.PlayerClass != null && AdventureController.Controller.PlayerClass.AbilitiesByCommand.ContainsKey("PumpkinBomb"))
			{
				Ability = AdventureController.Controller.PlayerClass.AbilitiesByCommand["PumpkinBomb"];
			}

			// Targets are gathered before the pumpkin is destroyed. Contains keeps one actor that
			// fills several cells from being hit twice.
			List<Actor> Affected = new List<Actor>();
			foreach (Cell C in Center.GetAdjacentCells(1, true))
			{
				if (C.CombatObject != null && !C.CombatObject.IsPlayer() && !Affected.Contains(C.CombatObject))
				{
					Affected.Add(C.CombatObject);
				}
			}

			Actor Blast = ActorFactory.Factory.CreateObject("Object");
			Blast.AddPart(new AnimationOneshot(delegate { }));
			Center.AddActor(Blast);
			Blast.PlaySpriterAnimation("blockhead/pumpkin/pumkin splosion");
			ParentObject.PlaySound("Bang");
			ParentObject.Destroy();

			if (Player != null && !Player.Dead)
			{
				// Without the ability on the player's class, the attacks run with a null ability
				// and a modifier of 0.
				int Modifier = (Ability == null) ? 0 : Ability.GetDamageModifier();
				foreach (Actor B in Affected)
				{
					Player.pPhysics.AttackActor(Ability, B, Modifier, string.Empty);
				}
				Player.FireEvent(new ActorEvent("AfterPumpkinBomb", "Cell", Center));
			}
		}
	}
}
