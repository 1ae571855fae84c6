/*
 * Warrior ultimate spin. It damages every enemy within radius 1, or 2 from level 2, and fires one
 * GenericWeaponTriggerUltimate event for each actor hit. It refuses before spending stamina when
 * no enemy is in reach.
 */
using System.Collections.Generic;

namespace QualeVel
{
	// Dervish: a whirling spin that hits every enemy around you.
	class ClassWarriorDervish : BaseActivatedAbility
	{
		public ClassWarriorDervish()
		{
			bUltimate = true;
		}

		public override string GetName()
		{
			return "Dervish";
		}

		public override string GetID()
		{
			return "UA_W_Der";
		}

		public override string GetCommand()
		{
			return "Dervish";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_dervish_highlight";
		}

		public override int GetStaminaCost()
		{
			return 3;
		}

		/// <summary>
		/// The radius is 1 at level 1 and 2 from level 2.
		/// </summary>
		public int GetRadius()
		{
			if (Level >= 2)
			{
				return 2;
			}
			return 1;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Spin and hit every enemy next to you.",
				"Spin and hit every enemy within 2 spaces.",
			};
		}

		public override bool OnActivated()
		{
			// The same radius is used for this check and for the hits below, so a use that passes
			// this check always has targets.
			if (GetEnemiesAround(Player.CurrentCell, GetRadius()).Count == 0)
			{
				return Refuse("There's no enemy close enough.");
			}
			AdventureController.Controller.Stamina -= GetStaminaCost();
			Player.PlaySpriterAnimation("whirlwind/whirlwind");
			Player.PlaySound("cleave");
			// Each actor that HitEnemiesAround returns gets its own trigger event carrying its
			// cell.
			foreach (Actor A in HitEnemiesAround(Player.CurrentCell, GetRadius()))
			{
				Player.FireEvent(new ActorEvent("GenericWeaponTriggerUltimate", "Target", A, "Cell", A.CurrentCell));
			}
			return true;
		}
	}
}
