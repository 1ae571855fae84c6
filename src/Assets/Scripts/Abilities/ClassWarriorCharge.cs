/*
 * Warrior rush. It walks up to 4 cells, or 6 from level 2, in the chosen direction until it
 * reaches a blocked cell or an occupied one. It moves the player to the last free cell and attacks
 * the occupant if that occupant is a hostile non-player. AfterWarriorCharge fires with the struck
 * cell, or the landing cell when nothing was hit.
 */
namespace QualeVel
{
	// Charge: rush in a direction and slam into the first enemy met.
	class ClassWarriorCharge : BaseActivatedDirectionalAbility
	{
		public override string GetName()
		{
			return "Charge";
		}

		public override string GetID()
		{
			return "UA_W_CH";
		}

		public override string GetCommand()
		{
			return "Charge";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_charge_highlight";
		}

		public override int GetStaminaCost()
		{
			return 1;
		}

		public int GetRange()
		{
			if (Level >= 2)
			{
				return 6;
			}
			return 4;
		}

		public override int GetDamageModifier()
		{
			if (Level >= 3)
			{
				return 4;
			}
			return 2;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Charge up to 4 spaces and hit the first enemy for 2 extra damage.",
				"Charge up to 6 spaces.",
				"The charge deals 4 extra damage.",
			};
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			Cell Destination = Player.CurrentCell;
			Actor Target = null;
			// The loop stops at the map edge, at an unwalkable cell, or at any occupied cell. Only
			// a hostile, non-player occupant becomes the target. Destination always holds the last
			// free cell reached.
			for (int i = 0; i < GetRange(); i++)
			{
				Cell Next = Destination.GetCellFromDirection(Dir);
				if (Next == null || !Next.IsWalkable())
				{
					break;
				}
				if (Next.CombatObject != null)
				{
					if (!Next.CombatObject.IsPlayer() && Next.CombatObject.IsHostile())
					{
						Target = Next.CombatObject;
					}
					break;
				}
				Destination = Next;
			}
			// This refuses only when the player cannot move at all and there is no target, for
			// example a wall in the very next cell. An enemy right next to the player is attacked
			// without moving.
			if (Target == null && Destination == Player.CurrentCell)
			{
				return Refuse("There's something in the way.");
			}
			// The event cell is the target's cell when something was hit, otherwise the landing
			// cell.
			Cell HitCell = Destination;
			if (Target != null)
			{
				HitCell = Target.CurrentCell;
			}
			SpendTurn();
			Player.PlaySound("Bull1");
			// The player is moved before the attack, so the hit is made from the landing cell.
			if (Destination != Player.CurrentCell)
			{
				Destination.AddActor(Player);
				Player.pPhysics.HurryWalk();
			}
			if (Target != null)
			{
				Player.pPhysics.AttackActor(this, Target, 0);
			}
			Player.FireEvent(new ActorEvent("AfterWarriorCharge", "Cell", HitCell));
			AdventureController.Controller.SelectDefaultMelee();
			return false;
		}
	}
}
