/*
 * Archer directional shot. It walks cell by cell from the player in the chosen direction and
 * gathers every visible non-player actor. Each one is attacked in the order met, so the nearest
 * comes first. Nothing is spent when no actor is found.
 */
using System.Collections.Generic;

namespace QualeVel
{
	// Piercing Shot: an arrow that hits every enemy in a line until it meets a wall.
	class ClassArcherAbilityPiercingShot : BaseActivatedDirectionalAbility
	{
		public override string GetName()
		{
			return "Piercing Shot";
		}

		public override string GetID()
		{
			return "UA_A_PS";
		}

		public override string GetCommand()
		{
			return "PiercingShot";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_piercing_shot_highlight";
		}

		public override int GetStaminaCost()
		{
			return 2;
		}

		public int GetRange()
		{
			if (Level >= 2)
			{
				return 10;
			}
			return 6;
		}

		public override int GetDamageModifier()
		{
			if (Level >= 3)
			{
				return 2;
			}
			return 0;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Shoot an arrow that pierces every enemy in a line.",
				"The arrow flies further.",
				"The arrow deals 2 extra damage.",
			};
		}

		public override bool OnBeforeMove(string Dir)
		{
			// An earlier action this turn, or too little stamina, ends the call quietly, with no
			// refusal message.
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			List<Actor> Targets = new List<Actor>();
			Cell C = Player.CurrentCell.GetCellFromDirection(Dir);
			// The walk starts at the adjacent cell and checks at most GetRange() cells (6, or 10
			// from level 2). It stops early at the map edge or at the first occluding cell, so
			// walls block the shot.
			for (int i = 0; i < GetRange() && C != null && !C.IsOccluding(); i++)
			{
				// Contains keeps each actor in the list once, even if it is met again further
				// along.
				if (C.CombatObject != null && C.Visible && !C.CombatObject.IsPlayer() && !Targets.Contains(C.CombatObject))
				{
					Targets.Add(C.CombatObject);
				}
				C = C.GetCellFromDirection(Dir);
			}
			if (Targets.Count == 0)
			{
				return Refuse("There's no enemy in that direction.");
			}
			SpendTurn();
			Player.pPhysics.Skeleton.PlaySpriterAnimation("blockhead/throw");
			Player.PlaySound("zap");
			foreach (Actor Target in Targets)
			{
				// Every gathered target gets its own AttackActor call with this ability, so the
				// damage bonus applies to each hit.
				Player.pPhysics.AttackActor(this, Target, 0, null);
			}
			AdventureController.Controller.SelectDefaultMelee();
			return false;
		}
	}
}
