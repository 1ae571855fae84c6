/*
 * Vampire spin that damages every enemy within 1 cell. From level 2 it also pushes each non-boss
 * it hits one cell away from the player. The ability refuses before spending anything when no
 * enemy is adjacent.
 */
using System.Collections.Generic;

namespace QualeVel
{
	// Cape Spin: whirl your cape, hitting every enemy next to you.
	class ClassVampireAbilityCapeSpin : BaseActivatedAbility
	{
		public override string GetName()
		{
			return "Cape Spin";
		}

		public override string GetID()
		{
			return "UA_V_CS";
		}

		public override string GetCommand()
		{
			return "CapeSpin";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_cape_spin_highlight";
		}

		public override int GetStaminaCost()
		{
			return 1;
		}

		/// <summary>
		/// A value of -1 means the current Level. Level 3 and above give 1.5, and lower levels give
		/// 1.
		/// </summary>
		public override float GetDamageMultiplier(int _Level)
		{
			if (_Level == -1)
			{
				return GetDamageMultiplier(Level);
			}
			if (_Level >= 3)
			{
				return 1.5f;
			}
			return 1f;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Spin your cape, hitting every enemy next to you.",
				"The spin also knocks them back a space.",
				"The spin deals 50% more damage.",
			};
		}

		public override bool OnActivated()
		{
			// This check runs before stamina is taken, so a refused use costs nothing.
			if (GetEnemiesAround(Player.CurrentCell, 1).Count == 0)
			{
				return Refuse("There's no enemy next to you.");
			}
			AdventureController.Controller.Stamina -= GetStaminaCost();
			Player.PlaySpriterAnimation("whirlwind/whirlwind");
			Player.PlaySound("leaves");
			foreach (Actor A in HitEnemiesAround(Player.CurrentCell, 1))
			{
				// The push direction runs from the player's cell toward the target, which drives
				// it away. Bosses are never pushed, and AfterShove fires only when Push reports
				// success.
				if (Level >= 2 && !A.IsBoss() && A.Push(Player.CurrentCell.GetDirectionFromCell(A.CurrentCell)))
				{
					Player.FireEvent(new ActorEvent("AfterShove", "Target", A));
				}
			}
			Player.FireEvent("AfterCapeSpin");
			return true;
		}
	}
}
