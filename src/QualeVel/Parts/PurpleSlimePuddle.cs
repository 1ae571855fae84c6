/*
 * Fires a purple bolt that wanders from a puddle through walkable cells once a combat actor
 * without NoSlip steps in. It damages every combat actor it crosses and sets off untriggered
 * purple puddles on its path, which bolt in turn. SlimeBolt has two modes. Called with null
 * targets, it gathers victims through a recursive call and then rolls damage by difficulty. Called
 * with a list, it does the walk. bTriggered keeps each puddle from bolting twice.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using QualeVel.Parts;

namespace QualeVel.Parts
{
	public class PurpleSlimePuddle: IPart
	{
		/// <summary>
		/// Set when a puddle's walk begins, so chained bolts skip puddles that already fired.
		/// </summary>
		public bool bTriggered;
		public string EasyLength = "6";
		public string HardLength = "6";
		public string SavageLength = "6";
		public string EasyDamage = "4-6";
		public string HardDamage = "6-8";
		public string SavageDamage = "6-8";
		
		public PurpleSlimePuddle()
		{
		}
		
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "ActorEnteredCell");
		}
		
		public void SlimeBolt(Cell C, List<Actor> Targets = null) {
			if (Targets == null) {
				List<Actor> Combatants = new List<Actor>();
				SlimeBolt(C, Combatants);
				
				// A difficulty name that matches none of the three keeps the Easy damage.
				string HoldDamage = this.EasyDamage;
				if (Rules.GetDifficulty() == "Easy")
					HoldDamage = this.EasyDamage;
				if (Rules.GetDifficulty() == "Hard")
					HoldDamage = this.HardDamage;
				if (Rules.GetDifficulty() == "Savage")
					HoldDamage = this.SavageDamage;

				foreach(Actor Combatant in Combatants)
					Combatant.GetPart<Combat>().Health -= Rules.Roll(HoldDamage);
			} else {
				this.bTriggered = true;
				// Length likewise stays 6 for an unmatched difficulty.
				int Length = 6;

				if (Rules.GetDifficulty() == "Easy")
					Length = Rules.Roll(this.EasyLength);
				if (Rules.GetDifficulty() == "Hard")
					Length = Rules.Roll(this.HardLength);
				if (Rules.GetDifficulty() == "Savage")
					Length = Rules.Roll(this.SavageLength);

				SoundManager.PlaySound("crackle", false, 0.2f, 0.2f);
				List<Cell> CellMemory = new List<Cell>();
				List<Vector3> PositionMemory = new List<Vector3>();
				// Each pass records the current cell, then steps to a random cardinal neighbour
				// that is walkable and not yet visited. The walk ends when Length reaches zero or
				// no step is possible. With Length 6 on open ground, six cells are recorded.
				for(int i = 0; Length > 0; i++) {
					CellMemory.Add(C);
					PositionMemory.Add(C.Center + new Vector3(0, 0, -10));
					if (C.CombatObject != null && !Targets.Contains(C.CombatObject))
						Targets.Add(C.CombatObject);
						
					if (C.HasActorWithPart("PurpleSlimePuddle")) {
						Actor N = C.GetActorWithPart("PurpleSlimePuddle")[0];
						// The chained puddle is flagged first, then its own null-target SlimeBolt
						// does a full gather-and-damage pass before the puddle is destroyed.
						if (N != null && !N.GetPart<PurpleSlimePuddle>().bTriggered) {
							N.GetPart<PurpleSlimePuddle>().bTriggered = true;
							N.GetPart<PurpleSlimePuddle>().SlimeBolt(C, null);
							N.Destroy();
						}
					}
						
					string[] Dirs = Rules.GetRandomCardinalDirections();
					bool Succeeded = false;
					foreach (string s in Dirs) {
						Cell Dest = C.GetCellFromDirection(s);
						if (Dest.IsWalkable() && !CellMemory.Contains(Dest)) {
							C = Dest;
							Succeeded = true;
							break;
						}
					}
					if (!Succeeded) {
						break;
					}
					Length--;
				}
				// One recorded cell gives no line to draw, so the bolt visual needs at least two
				// positions.
				if (CellMemory.Count >= 2) {
					LightningBolt.Bolt("Purple", PositionMemory, 0.8f, 12, 12, 12, 24);
				}
			}
		}
		
		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "ActorEnteredCell") {
				try
				{
					Actor A = E.GetParameter<Actor>("Actor");
					if (!A.HasTag("NoSlip") && A.HasPart("Combat")) {
						// A puddle already set off by a chain is still destroyed here, but it does
						// not bolt again.
						if (!bTriggered) {
							SlimeBolt(ParentObject.CurrentCell);

						}
						ParentObject.Destroy();
					}
				}
				catch
				{
				}
			}
			return true;
		}
	}
}
