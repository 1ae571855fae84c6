/*
 * Before each AI action, counts a rolled timer down and then summons Object actors into shuffled
 * walkable cells without a combatant around the owner. It then marks the owner as having acted and
 * returns false; countdown turns return true.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Wintellect.PowerCollections;

namespace QualeVel.Parts {
	public class Summoner : IPart {
		public int Radius = 0;
		/// <summary>
		/// -999 means not yet rolled, and the first event only rolls Turns. With a roll of 3, the
		/// next three events count it down to 0 and the fourth summons.
		/// </summary>
		public int Timer = -999;
		public string Object = "Web";
		public string Turns = "3-4";
		public string Amount = "3-4";
		
		public Summoner() {
		}
		
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "BeforeAITakeAction");
		}
		
		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "BeforeAITakeAction")
			{
				if (Timer == -999) {
					Timer = Rules.Roll(Turns);
					return true;
				}
				if (Timer <= 0)
				{
					Player.PlaySound("poof");
					Timer = Rules.Roll(Turns);
					this.ParentObject.pPhysics.bActed = true;
					List<Cell> Cells = this.ParentObject.CurrentCell.GetAdjacentCells(1, true);
					Cell[] RandCells = Algorithms.RandomShuffle<Cell>(Cells);
					// At most Amount actors are placed; fewer appear when qualifying cells run out
					// before i reaches zero.
					int i = Rules.Roll(this.Amount);
					for (int ij = 0; ij < RandCells.Length; ij++) {
						if (RandCells[ij].IsWalkable() && RandCells[ij].CombatObject == null) {
							RandCells[ij].AddActor(ActorFactory.CreateActor(Object));
							RandCells[ij].PlayOneoffAnimation("blockhead/smoke_puff", 0, new Vector3(0, -24, -100));
							i -= 1;
						}
						if (i <= 0)
							return false;
					}
					return false;
				} else {
					Timer -= 1;
					return true;
				}
			}
			return base.FireEvent(E);
		}
	}
}
