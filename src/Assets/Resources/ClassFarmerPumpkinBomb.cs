/*
 * Defines a directional ability that plants PumpkinBomb actors along a line from the player, one
 * to three of them depending on Level. OnBeforeMove checks the adjacent cell, then walks cells in
 * the chosen direction to pick where bombs go. On success it charges 2 stamina, marks the player
 * as acted and creates the bombs 0.2 s later, firing "Placed" on each.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel
{
    // Pumpkin Bomb:
    // Place a damaging area somewhere in that direction.
    // Costs 2 stamina.
    class ClassFarmerPumpkinBomb : BaseActivatedDirectionalAbility
    {
        public override string GetName() {
            return "Pumpkin Bomb";
        }

        public override string GetID() {
            return "UA_F_Pum";
        }

        public override string GetSprite() {
            return "FarmerAbilityAtlas,icon_skill_pumpkin_bomb_highlight";
        }

        public override string GetCommand()
        {
            return "PumpkinBomb";
        }

        public override int GetStaminaCost()
        {
            return 2;
        }
        public override string GetDescription()
        {
            return "Press icon to use, then press arrow to choose direction.";
        }
	/// <summary>
	/// -1 stands for the ability's current Level and is resolved by one recursive call. Levels up
	/// to 1 give 1.0, 2 gives 1.1, 3 and 4 give 1.2, 5 gives 1.3, and anything above 5 falls back
	/// to 1.0. For example, at Level 3 a -1 request returns 1.2.
	/// </summary>
	public override float GetDamageMultiplier(int _Level)
	{
		if ( _Level == -1 ) {
		    return GetDamageMultiplier(Level);
		}
		if ( _Level <= 1 ) { return 1f; }
		if ( _Level == 2 ) { return 1.1f; }
		if ( _Level == 3 ) { return 1.2f; }
		if ( _Level == 4 ) { return 1.2f; }
		if ( _Level == 5 ) { return 1.3f; }
		return 1.0f;
	}

	public override string[] GetLevelTextLines()
	{
		return new string[] {
			"Plant a bomb in an adjacent space that explodes when an enemy steps on it.", //Base ability
			"Plant an extra bomb nearby.", //One upgrade.
			"Plant two extra bombs nearby.", // Two upgrades.
		};
	}
        public override string GetLevelText()
        {
            if (Level <= 0)
            {
                return "Plants a pumpkin in a chosen direction that explodes when an enemy steps on it. Deals damage in a 3x3 area.";
            }
            else if (Level == 1)
            {
                return "Plants a pumpkin in a chosen direction that explodes when an enemy steps on it. Deals damage in a 3x3 area.\n" +
                    "\n" +
                    "Next level:\n" +
                    "Plants 2 bombs.";
            }
            else if (Level == 2)
            {
                return "Plants 2 pumpkins in a chosen direction that explodes when an enemy steps on it. Deals damage in a 3x3 area.\n" +
                    "\n" +
                    "Next level:\n" +
                    "Plant 3 bombs.";
            }
            else
            {
                return "Plants 3 pumpkins in a chosen direction that explodes when an enemy steps on it. Deals damage in a 3x3 area.";
            }
        }

        public override bool OnBeforeMove(string Direction)
        {
            // Acts only before the player has acted this turn and when stamina covers the cost;
            // the method returns false in every case.
            if (Player.pPhysics.bActed == false && AdventureController.Controller.Stamina >= GetStaminaCost())
            {
                Cell Target = Player.CurrentCell.GetCellFromDirection(Direction);
                // The adjacent cell must exist, be walkable and hold no bomb; otherwise the use
                // fails with no cost.
                if (Target == null || Target.HasActor("PumpkinBomb") || Target.IsWalkable() == false)
                {
                    ViewEffects.FloatingBannerText("There's something blocking the way.");
                    SoundManager.PlaySound("AbilityFail");
                    return false;
                }
                // The walk below restarts from the player's own cell, so its first step only moves
                // onto the adjacent cell.
                Target = Player.CurrentCell;

                // One bomb, plus one more at Level 2 and another at Level 3 or higher.
                int Bombs = 1;
                if (Level >= 2)
                {
                    Bombs += 1;
                }
                if (Level >= 3)
                {
                    Bombs += 1;
                }

                bool Success = false;
                List<Cell> Cells = new List<Cell>();
                // PumpkinModCount is the number of cells still to skip before the next bomb.
                // Starting at 1 means the player's cell is skipped and the first bomb goes in the
                // adjacent cell. Step one decrements 1 to 0 and moves on; step two places a bomb
                // there.
                int PumpkinModCount = 1;
                int Distance = 0;
                while (Bombs > 0)
                {
                    if (Target == null)
                    {
                        break;
                    }
                    Cell NextCell = Target.GetCellFromDirection(Direction);

                    if (NextCell == null)
                    {
                        break;
                    }

                    // When the next cell is not walkable, the current cell receives a bomb and the
                    // walk ends, even if more bombs remain. At the map edge the walk ends without
                    // placing anything.
                    if (NextCell.IsWalkable() == false)
                    {
                        Cells.Add(Target);
                        Success = true;
                        break;
                    }
                    // A cell that already holds a bomb is passed over without using up a bomb or
                    // resetting the skip count, so the next cell is tried.
                    if (PumpkinModCount <= 0)
                    {
		                    if (Target.HasActor("PumpkinBomb") == false)
		                    {
			                    Bombs--;
			                    Cells.Add(Target);
			                    Success = true;
			                    // A fresh skip count from Rules.Random(1, 2) spaces the later
			                    // bombs along the line.
			                    PumpkinModCount = Rules.Random(1, 2);
		                    }
                    }
                    else
                    {
                        PumpkinModCount--;
                    }
                    Target = NextCell;
                    Distance++;
                }

                // Costs and the acted flag apply at once; the bombs appear 0.2 s later, while the
                // throw animation starts now.
                if (Success)
                {
                    Player.pPhysics.bActed = true;
                    AdventureController.Controller.Stamina -= GetStaminaCost();
                    Player.After(.2f, () => {
                        
                        foreach (Cell C in Cells)
                        {
                            C.AddActor("PumpkinBomb").FireEvent("Placed");
                        }
                        Player.PlaySound("poof");
                        AdventureController.Controller.SelectDefaultMelee();

                    });
                    Player.pPhysics.Skeleton.PlaySpriterAnimation("blockhead/throw2");
                }
            }
            return false;
        }
    }
}
