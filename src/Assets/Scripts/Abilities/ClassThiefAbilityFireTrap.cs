/*
 * Thief area attack. It targets the cell next to the player in the chosen direction, shows flames
 * over that cell and its neighbours, and deals fire damage in radius 1 around it. The turn is
 * spent only if that cell exists and is not occluding.
 */
namespace QualeVel
{
	// Fire Trap: a burst of flame in the space next to you, burning everything around it.
	class ClassThiefAbilityFireTrap : BaseActivatedDirectionalAbility
	{
		public override string GetName()
		{
			return "Fire Trap";
		}

		public override string GetID()
		{
			return "UA_T_FT";
		}

		public override string GetCommand()
		{
			return "FireTrap";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_fire_trap_highlight";
		}

		public override int GetStaminaCost()
		{
			return 2;
		}

		/// <summary>
		/// Level 1 gives 0, level 2 gives 1 and level 3 gives 2, so each level past the first adds
		/// one.
		/// </summary>
		public override int GetDamageModifier()
		{
			if (Level >= 2)
			{
				return Level - 1;
			}
			return 0;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Spring a fire trap next to you that burns a 3x3 area.",
				"The fire deals 1 extra damage.",
				"The fire deals 2 extra damage.",
			};
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			Cell Center = Player.CurrentCell.GetCellFromDirection(Dir);
			// A missing or occluding neighbour is refused before any turn or stamina is spent.
			if (Center == null || Center.IsOccluding())
			{
				return Refuse("There's something blocking the way.");
			}
			SpendTurn();
			Player.pPhysics.Skeleton.PlaySpriterAnimation("blockhead/throw2");
			Player.PlaySound("Blast1");
			int n = 0;
			// The flame delay grows by 0.05 for each cell, in the order GetAdjacentCells returns
			// them, so the cells light one after another.
			foreach (Cell C in Center.GetAdjacentCells(1, true))
			{
				C.Flames(n * 0.05f);
				n++;
			}
			// Damage covers the same radius-1 area as the flames and is tagged "Fire".
			HitEnemiesAround(Center, 1, "Fire");
			AdventureController.Controller.SelectDefaultMelee();
			return false;
		}
	}
}
