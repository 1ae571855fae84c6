/*
 * Weapon modifier parts subscribe to weapon and ability events in Register. In FireEvent they lay
 * flame or frost patterns over map cells, then subtract health through each hit actor's Combat
 * part. Frost mods freeze hostile non-player actors with Frozen(2), skip any that have the
 * WasFrozen property, and scatter ice shards with IceChips when a hit kills. Fire mods first
 * collect receivers while lighting cells with staggered Flames delays, then deal damage in a
 * second pass, raised when Player has the AccessorymodHelmOfFlames part. Several later mods
 * register no events and only return true.
 */
namespace QualeVel.Parts
{
    using QualeVel.Particles;
	using System; 
 	using System.Collections.Generic; 
	using UnityEngine;
	
	public class WeaponmodBitingFrost : IPart
	{
		public WeaponmodBitingFrost ()
		{
		}
		
		public override void Register (Actor Object)
		{
			// The normal trigger and the Ultimate trigger run the same handler.
			Object.RegisterPartEvent (this, "GenericWeaponTrigger");
			Object.RegisterPartEvent (this, "GenericWeaponTriggerUltimate");
		}
		
		public static string GetText ()
		{
			return "Blasts a 3x3 area with frost that deals 1-2 damage and freezes enemies for 1 turn. Works once per enemy.";
		}
		
		/// <summary>
		/// Plays a shatter sound and launches three ice-shard sprites from the cell's centre,
		/// offset by -300 on z. Each gets its own random values from 45-135, 200-500 and 1-720,
		/// plus the fixed (0, -800, 0) vector.
		/// </summary>
		public static void IceChips (Cell C)
		{
			SoundManager.PlaySound ("Shatter");
			ParticleManager.AddProjectile ("AdventureUIAtlas1,iceshard1", C.Center + new UnityEngine.Vector3 (0, 0, -300), Rules.Random (45, 135), Rules.Random (200, 500), new UnityEngine.Vector3 (0, -800, 0), 1f, Rules.Random (1, 720), 1f);
			ParticleManager.AddProjectile ("AdventureUIAtlas1,iceshard2", C.Center + new UnityEngine.Vector3 (0, 0, -300), Rules.Random (45, 135), Rules.Random (200, 500), new UnityEngine.Vector3 (0, -800, 0), 1f, Rules.Random (1, 720), 1f);
			ParticleManager.AddProjectile ("AdventureUIAtlas1,iceshard3", C.Center + new UnityEngine.Vector3 (0, 0, -300), Rules.Random (45, 135), Rules.Random (200, 500), new UnityEngine.Vector3 (0, -800, 0), 1f, Rules.Random (1, 720), 1f);
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "GenericWeaponTrigger" || E.ID == "GenericWeaponTriggerUltimate") {
				List<Cell> HitCells = new List<Cell> ();
				Cell Origin = E.GetParameter<Cell> ("Cell");
				
				SoundManager.PlaySound ("Crystal1");
				
				int I = 0;
				// Visits each cell that GetAdjacentCells(1, true) returns around the event's Cell.
				// Each cell lights 0.05 seconds after the previous one, so the fifth lights at
				// 0.2.
				foreach (Cell Cell in Origin.GetAdjacentCells(1, true)) {
					Cell.Flames (I * 0.05f, true);
					I++;
					
					Actor CombatObject = Cell.CombatObject;
					// Only hostile non-player actors without WasFrozen are hit. The Shatter sound
					// plays only when ApplyEffect reports the freeze took, but the Rules.Random(3,
					// 4) damage lands either way, and a kill scatters IceChips at that cell.
					if (CombatObject != null && !CombatObject.IsPlayer() && CombatObject.IsHostile() && !CombatObject.HasProperty("WasFrozen")) {
						if (CombatObject.ApplyEffect (new Frozen (2)))
							CombatObject.PlaySound ("Shatter");
						CombatObject.GetPart<Combat>().Health -= Rules.Random (3, 4);
						if (CombatObject.Dead) {
							IceChips (Cell);
						}
					}
				}
			}
			return true;
		}
	}
	
	public class WeaponmodFrostbarb : IPart
	{
		public WeaponmodFrostbarb ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "GenericWeaponTrigger");
			Object.RegisterPartEvent (this, "GenericWeaponTriggerUltimate");
		}
		
		/// <summary>
		/// Returns true when some direction in Cell.DirectionListOrdinalOnly leads to an existing
		/// cell not yet in HitCells. The barb loop uses this to stop once no unused neighbour
		/// remains.
		/// </summary>
		private static bool HasOpenCardinal (Cell C, List<Cell> HitCells)
		{
			foreach (string Dir in Cell.DirectionListOrdinalOnly) {
				Cell N = C.GetCellFromDirection (Dir);
				if (N != null && !HitCells.Contains (N))
					return true;
			}
			return false;
		}
		
		public static string GetText ()
		{
			return "Shoots a frost barb that deals 1-2 damage and freezes enemies for 1 turn. Works once per enemy.";
		}
		
		public static void IceChips (Cell C)
		{
			SoundManager.PlaySound ("Shatter");
			ParticleManager.AddProjectile ("AdventureUIAtlas1,iceshard1", C.Center + new UnityEngine.Vector3 (0, 0, -300), Rules.Random (45, 135), Rules.Random (200, 500), new UnityEngine.Vector3 (0, -800, 0), 1f, Rules.Random (1, 720), 1f);
			ParticleManager.AddProjectile ("AdventureUIAtlas1,iceshard2", C.Center + new UnityEngine.Vector3 (0, 0, -300), Rules.Random (45, 135), Rules.Random (200, 500), new UnityEngine.Vector3 (0, -800, 0), 1f, Rules.Random (1, 720), 1f);
			ParticleManager.AddProjectile ("AdventureUIAtlas1,iceshard3", C.Center + new UnityEngine.Vector3 (0, 0, -300), Rules.Random (45, 135), Rules.Random (200, 500), new UnityEngine.Vector3 (0, -800, 0), 1f, Rules.Random (1, 720), 1f);
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "GenericWeaponTrigger" || E.ID == "GenericWeaponTriggerUltimate") {
				List<Cell> HitCells = new List<Cell> ();
				Cell Origin = E.GetParameter<Cell> ("Cell");
				// Seeding HitCells with the origin and the player's cell keeps the barb from
				// stepping onto either again.
				HitCells.Add (Origin);
				HitCells.Add (Player.CurrentCell);
				int I = 0;
				
				Cell TestCell = Origin;
				Cell Next = Origin;
				
				SoundManager.PlaySound ("Crystal1");
				
				// Strikes at most three cells: the origin at delay 0, then two further cells at
				// 0.05 and 0.1. After each strike it stops if HasOpenCardinal finds no unused
				// neighbour of the current cell. Otherwise it rolls random cardinal directions
				// until one gives an existing cell not yet hit, then moves there and marks it.
				while (I < 3) {
					Next.Flames (I * 0.05f, true);
					I++;
					Actor CombatObject = Next.CombatObject;
					// Same freeze and kill handling as WeaponmodBitingFrost, but with
					// Rules.Random(1, 2) damage.
					if (CombatObject != null && !CombatObject.IsPlayer() && CombatObject.IsHostile() && !CombatObject.HasProperty("WasFrozen")) {
						if (CombatObject.ApplyEffect (new Frozen (2)))
							CombatObject.PlaySound ("Shatter");
						CombatObject.GetPart<Combat>().Health -= Rules.Random (1, 2);
						if (CombatObject.Dead) {
							IceChips (Next);
						}
					}
					if (!HasOpenCardinal (TestCell, HitCells))
						break;
					while (Next == null || HitCells.Contains(Next)) {
						Next = TestCell.GetCellFromDirection(Rules.GetRandomCardinalDirection ());
					}
					TestCell = Next;
					HitCells.Add (TestCell);
				}
			}
			return true;
		}
	}
	
	public class WeaponmodFlaming : IPart
	{
		public WeaponmodFlaming ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "FlamingWeaponTrigger");
		}
		
		public static string GetText ()
		{
			return "Shoots a pillar of flame that deals 4-6 damage.";
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			List<Actor> FireReceivers = new List<Actor> ();
			if (E.ID == "FlamingWeaponTrigger") {
                // A Direction of "Random" is replaced by one random cardinal direction for the
                // whole pillar.
                var flameDir = E.GetParameter<string>("Direction");
                if (flameDir == "Random")
                {
                    flameDir = Rules.GetRandomCardinalDirection();
                }
                Player.PlaySound("Blast1");
				Cell StartCell;
				// A Cell parameter overrides the default of the parent actor's own cell.
				if (E.HasParameter ("Cell"))
					StartCell = E.GetParameter<Cell> ("Cell");
				else
					StartCell = ParentObject.CurrentCell;
                // The start cell is lit unless the player stands on it, and its occupant is not
                // added to the receivers.
                if (StartCell.CombatObject == null || !StartCell.CombatObject.IsPlayer())
                    StartCell.Flames(0f);
				// Extends up to six cells in flameDir. It stops at the map edge or at the first
				// cell with any wall, and that wall cell is not lit.
				for (int I = 0; I < 6; I++) {
					
					StartCell = StartCell.GetCellFromDirection (flameDir);
					if (StartCell == null || StartCell.Wall != Cell.WallType.None) {
						break;
					}
					StartCell.Flames(0f);
					if (StartCell.CombatObject != null && !StartCell.CombatObject.IsPlayer()) {
						FireReceivers.Add(StartCell.CombatObject);
					}
				}
				// FireImmune actors take nothing. Damage is Rules.Random(4, 6), times 1.5 with the
				// helm and truncated by the int cast, so a roll of 5 becomes 7.
				foreach (Actor Actor in FireReceivers) {
					if (!Actor.HasTag ("FireImmune") && !Actor.IsPlayer()) {
						int num = Rules.Random (4, 6);
						if (!Actor.IsPlayer() && Player.HasPart ("AccessorymodHelmOfFlames"))
							num = (int)(num * 1.5f);
						Actor.GetPart<Combat>().Health -= num;
					}
				}
			}
			return true;
		}
	}
	
	public class WeaponmodFlamingPumpkinChucker : IPart
	{
		public WeaponmodFlamingPumpkinChucker ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "AfterPumpkinBomb");
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "AfterPumpkinBomb") {
				Cell StartCell = E.GetParameter ("Cell") as Cell;
				
				Player.PlaySound ("Blast1");
				
				List<Actor> FireReceivers = new List<Actor> ();
				
				// From the bomb's cell, runs one line for each entry in Rules.OrdinalDirections,
				// up to six cells each. A line passes through open and Mirror cells and stops at
				// any other wall or at the map edge.
				foreach (string Dir in Rules.OrdinalDirections) {
					Cell TestCell = StartCell.GetCellFromDirection (Dir);
					int Distance = 6;
					while (TestCell != null && (TestCell.Wall == Cell.WallType.None || TestCell.Wall == Cell.WallType.Mirror) && Distance > 0) {
						// A non-player actor is added only once even when several lines cross it,
						// so it is damaged once.
						if (TestCell.CombatObject != null && !TestCell.CombatObject.IsPlayer() && !FireReceivers.Contains(TestCell.CombatObject))
							FireReceivers.Add(TestCell.CombatObject);

						// The delay grows by 0.1 per step along each line: the first cell lights
						// at 0 and the sixth at 0.5, so all lines spread at the same pace.
						TestCell.Flames((6-Distance) * 0.1f);
						TestCell = TestCell.GetCellFromDirection(Dir);
						Distance--;
					}
				}
				
				foreach (Actor Actor in FireReceivers) {
					// A flat 2 damage, or 4 with the helm.
					int Damage = 2;
					if (!Actor.IsPlayer() && Player.HasPart ("AccessorymodHelmOfFlames"))
						Damage = Damage + 2;
					Actor.GetPart<Combat>().Health -= Damage;
				}
			}
			return true;
		}
	}
	

	
	public class WeaponmodFreezing : IPart
	{
		public WeaponmodFreezing ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "FreezingWeaponTrigger");
		}
		
		public static string GetText ()
		{
			return "Deals 1-2 extra frost damage and freezes unfrozen enemies for 1 turn. Works once per enemy.";
		}
		
		public static void IceChips (Cell C)
		{
			SoundManager.PlaySound ("Shatter");
			ParticleManager.AddProjectile ("AdventureUIAtlas1,iceshard1", C.Center + new UnityEngine.Vector3 (0, 0, -300), Rules.Random (45, 135), Rules.Random (200, 500), new UnityEngine.Vector3 (0, -800, 0), 1f, Rules.Random (1, 720), 1f);
			ParticleManager.AddProjectile ("AdventureUIAtlas1,iceshard2", C.Center + new UnityEngine.Vector3 (0, 0, -300), Rules.Random (45, 135), Rules.Random (200, 500), new UnityEngine.Vector3 (0, -800, 0), 1f, Rules.Random (1, 720), 1f);
			ParticleManager.AddProjectile ("AdventureUIAtlas1,iceshard3", C.Center + new UnityEngine.Vector3 (0, 0, -300), Rules.Random (45, 135), Rules.Random (200, 500), new UnityEngine.Vector3 (0, -800, 0), 1f, Rules.Random (1, 720), 1f);
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "FreezingWeaponTrigger") {
				Actor Target = E.GetParameter ("Target") as Actor;
				// Returns at once when the Target parameter is missing or is not an Actor.
				if (Target == null) {
					return true;
				}
				// A target that is already dead, destroyed, frozen or off the map takes no damage.
				// Unless it has WasFrozen, ice chips appear at a cell taken from the event.
				// Direction is read relative to the player's cell, and a Cell parameter, read
				// second, wins when both exist.
				if (Target.Dead || Target.bDestroyed || Target.HasEffect("Frozen") || Target.CurrentCell == null) {
					if (Target.HasProperty("WasFrozen")) {
						return true;
					}
					Cell IceCell = null;
					if (E.HasParameter ("Direction")) {
						IceCell = Player.CurrentCell.GetCellFromDirection (E.GetParameter<string> ("Direction"));
					}
					if (E.HasParameter ("Cell")) {
						IceCell = E.GetParameter<Cell> ("Cell");
					}
					if(IceCell != null)
						IceChips (IceCell);
				} else {
					if (Target.HasProperty("WasFrozen")) {
						return true;
					}
					// Freezes a fresh target; the Crystal1 sound plays only when ApplyEffect
					// returns true.
					if (Target.ApplyEffect (new Frozen (2))) {
						Target.PlaySound("Crystal1");
					}
					// Read before the damage so that IceChips uses the cell the target stood on
					// when it was hit.
					Cell TargetCell = Target.CurrentCell;
					Target.GetPart<Combat>().Health -= Rules.Random (1, 2);
					if (Target.Dead) {
						IceChips (TargetCell);
					}
				}
			}
			return true;
		}
	}
	
	public class WeaponmodFireWhip : IPart
	{
		public WeaponmodFireWhip ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "GenericWeaponTrigger");
			Object.RegisterPartEvent (this, "GenericWeaponTriggerUltimate");
		}
		
		public static string GetText ()
		{
			return "Shoots a curling whip of flame that deals 4-6 damage.";
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "GenericWeaponTrigger" || E.ID == "GenericWeaponTriggerUltimate") {
				string[]  Order = new string[] { "N", "NE", "E", "SE", "S", "SW",  "W", "NW", "N", "NE", "E", "SE", "S", "SW",  "W", "NW"};
				int Length = Rules.Random (4, 7);
				int Start = Rules.Random (0, 8);
				Player.PlaySound ("Blast1");
				Cell StartCell = E.GetParameter<Cell> ("Cell");
				List<Actor> FireReceivers = new List<Actor> ();
				// The start cell's occupant is also a receiver; the player is filtered out only
				// when damage is applied.
				if (StartCell != null && StartCell.CombatObject != null) {
					FireReceivers.Add (StartCell.CombatObject);
				}
				// Each cell is a neighbour of StartCell in the next clockwise direction, so the
				// whip curls around the start instead of travelling away. For example, Start 2
				// with Length 4 lights E, SE, S and SW. A missing neighbour is skipped but still
				// uses its step and its 0.05 delay slot.
				for (int I = 0; I < Length; I++) {
					Cell CellNext = StartCell.GetCellFromDirection (Order [Start + I]);
					if (CellNext == null)
						continue;
					CellNext.Flames (I * 0.05f);
					Actor CombatObject = CellNext.CombatObject;
					if (CombatObject != null && !FireReceivers.Contains(CombatObject)) {
						FireReceivers.Add (CombatObject);
					}
				}
				
				// Each non-player receiver takes Rules.Random(4, 6), times 1.5 with the helm and
				// truncated; this handler makes no FireImmune check.
				foreach (Actor Actor in FireReceivers) {
					int num = Rules.Random (4, 6);
					if (Player.HasPart ("AccessorymodHelmOfFlames"))
						num = (int)(num * 1.5f);
					if (!Actor.IsPlayer()) {
						Actor.GetPart<Combat>().Health -= num;
					}
				}
			}
			return true;
		}
	}
	
	public class WeaponmodHoarfrostGlaive : IPart
	{
		public WeaponmodHoarfrostGlaive ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "AfterShove");
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			// Every AfterShove applies Frozen(2) to the shoved target, with no hostility or
			// WasFrozen check.
			if (E.ID == "AfterShove") {
				Actor TargetActor = E.GetParameter ("Target") as Actor;

				TargetActor.ApplyEffect (new Frozen (2));
			}
			return true;
		}
	}
	
	public class WeaponmodInfernoBow : IPart
	{
		public WeaponmodInfernoBow ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "AfterShootArrow");
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "AfterShootArrow") {
				// A 50-in-100 roll makes the arrow burst 0.4 seconds later around the event's
				// Cell. The lambda captures TargetCell, so the burst uses this event's cell.
				if (Rules.Random (1, 100) <= 50) {
					Cell TargetCell = E.GetParameter ("Cell") as Cell;

					Player.After (0.4f, () => {
						Player.PlaySound ("Blast1");
						// Each cell from GetAllAdjacentCells lights after 0.15 to 0.4 seconds (0.1
						// plus 0.05 times a 1-6 roll). Each non-player occupant of those cells,
						// other than the centre cell, loses 2 health, or 4 with the helm.
						foreach (Cell Cell in TargetCell.GetAllAdjacentCells()) {
							Cell.Flames (0.1f + Rules.Random (1, 6) * 0.05f);
							if (Cell != TargetCell && Cell.CombatObject != null && !Cell.CombatObject.IsPlayer()) {
								int num = 2;
								if (Player.HasPart ("AccessorymodHelmOfFlames"))
									num += 2;
								Cell.CombatObject.GetPart<Combat>().Health -= num;
							}
						}
					});
				}
			}
			return true;
		}
	}

	public class WeaponmodInfernoPike : IPart
	{
		public WeaponmodInfernoPike ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "AfterWarriorCharge");
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			// Same burst as WeaponmodInfernoBow, run at once on AfterWarriorCharge with no chance
			// roll and no delay.
			if (E.ID == "AfterWarriorCharge") {
				Cell TargetCell = E.GetParameter ("Cell") as Cell;

				Player.PlaySound ("Blast1");
				foreach (Cell Cell in TargetCell.GetAllAdjacentCells()) {
					Cell.Flames (0.1f + Rules.Random (1, 6) * 0.05f);
					if (Cell != TargetCell && Cell.CombatObject != null && !Cell.CombatObject.IsPlayer()) {
						int num = 2;
						if (Player.HasPart ("AccessorymodHelmOfFlames"))
							num += 2;
						Cell.CombatObject.GetPart<Combat>().Health -= num;
					}
				}
			}
			return true;
		}
	}

	public class WeaponmodDancingFlames : IPart
	{
		public WeaponmodDancingFlames ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "FlamingWeaponTrigger");
		}
		
		public static string GetText ()
		{
			return "Shoots a gigantic swirl of flames that deals 4-6 damage.";
		}
		
		/// <summary>
		/// Together with GetDownDirection, picks the side cells DancingFlames may branch into.
		/// North-south travel branches west and east, east-west travel branches north and south,
		/// and diagonals branch to N, S, E or W. Unknown strings give N from both methods.
		/// </summary>
		public string GetUpDirection (string D)
		{
			if (D == "N")
				return "W";
			if (D == "S")
				return "W";
			if (D == "E")
				return "N";
			if (D == "W")
				return "N";
			if (D == "NE")
				return "N";
			if (D == "NW")
				return "N";
			if (D == "SE")
				return "S";
			if (D == "SW")
				return "S";

			return "N";
		}
		
		public string GetDownDirection (string D)
		{
			if (D == "N")
				return "E";
			if (D == "S")
				return "E";
			if (D == "E")
				return "S";
			if (D == "W")
				return "S";
			if (D == "NE")
				return "E";
			if (D == "NW")
				return "W";
			if (D == "SE")
				return "E";
			if (D == "SW")
				return "W";

			return "N";
		}
		
		/// <summary>
		/// Grows the swirl recursively, one step per level in Direction, and appends new cells to
		/// Cells without duplicates. Recursion stops when Length reaches 0 or the cell is null, so
		/// the call from FireEvent with Length 7 runs at most seven levels and adds at most three
		/// cells per level.
		/// </summary>
		public void DancingFlames (Cell C, string Direction, int Length, List<Cell> Cells)
		{
			if (Length <= 0)
				return;
			
			if (C == null)
				return;
			
			// The branch roll picks which of the current cell C, its up cell U and its down cell D
			// join this level. A roll of 0 gives C; 1 gives C and U; 2 gives C and D; 3 gives all
			// three; 4 gives U and D. Null side cells are dropped.
			int Branches = Rules.Random (0, 4);
			
			List<Cell> Branched = new List<Cell> ();
			
			Cell U = C.GetCellFromDirection (GetUpDirection (Direction));
			Cell D = C.GetCellFromDirection (GetDownDirection (Direction));
			
			if (Branches == 0 || Branches == 1 || Branches == 2 || Branches == 3) {
				if (C != null)
					Branched.Add (C);
			}
			
			if (Branches == 1 || Branches == 3 || Branches == 4) {
				if (U != null)
					Branched.Add (U);
			}
			
			if (Branches == 2 || Branches == 3 || Branches == 4) {
				if (D != null)
					Branched.Add (D);
			}

			foreach (Cell Cell in Branched) {
				if (!Cells.Contains(Cell))
					Cells.Add (Cell);
			}
			
			if (Branched.Count == 0) {
				return;
			}
			
			// With one branch, or a roll of 0, the flame continues one step ahead of Branched[0].
			if (Branches == 0 || Branched.Count <= 1) {
				DancingFlames (Branched [0].GetCellFromDirection (Direction), Direction, Length - 1, Cells);
				return;
			}
			// Otherwise a 1-in-8 roll enters the loop, which returns after its first element and
			// so continues only from Branched[0]. Any other roll continues from one randomly
			// chosen branch.
			if (Rules.Random (1, 8) == 8) {
                foreach (Cell Cell in Branched)
                {
                    DancingFlames(Cell.GetCellFromDirection(Direction), Direction, Length - 1, Cells);
                    return;
                }
			} else {
				DancingFlames (Branched [Rules.Random (0, Branched.Count - 1)].GetCellFromDirection (Direction), Direction, Length - 1, Cells);
				return;
			}
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			List<Actor> FireReceivers = new List<Actor> ();
			if (E.ID == "FlamingWeaponTrigger") {
				string direction = E.GetParameter<string> ("Direction");
                if (direction == "Random")
                {
                    direction = Rules.GetRandomCardinalDirection();
                }
                Player.PlaySound("Blast1");
				Cell StartCell;
				if (E.HasParameter ("Cell"))
					StartCell = E.GetParameter<Cell> ("Cell");
				else
					StartCell = ParentObject.CurrentCell;

				List<Cell> Cells = new List<Cell>();
				// The swirl starts one cell ahead of StartCell, and StartCell itself is not lit.
				DancingFlames (StartCell.GetCellFromDirection (direction), direction, 7, Cells);
				
				// The start cell's non-player occupant and the occupant of the first cell ahead
				// become receivers even when the swirl never reached them.
				if (StartCell != null && StartCell.CombatObject != null && !StartCell.CombatObject.IsPlayer() && !FireReceivers.Contains (StartCell.CombatObject)) {
						FireReceivers.Add (StartCell.CombatObject);
				}
				if (StartCell.GetCellFromDirection(direction) != null && StartCell.GetCellFromDirection (direction).CombatObject != null && !FireReceivers.Contains(StartCell.GetCellFromDirection (direction).CombatObject)) {
						FireReceivers.Add(StartCell.GetCellFromDirection (direction).CombatObject);
				}

                int index = 0;
                // Lights cells in the order DancingFlames added them, 0.02 seconds apart, so the
                // tenth cell lights at 0.18.
                foreach (Cell Cell in Cells)
                {
                    Cell.Flames(0.02f * index);
                    if (Cell.CombatObject != null && !Cell.CombatObject.IsPlayer() && !FireReceivers.Contains(Cell.CombatObject))
                    {
                        FireReceivers.Add(Cell.CombatObject);
                    }
                    index++;
                }
				
				// Same damage rule as WeaponmodFlaming: FireImmune actors are skipped, and others
				// take Rules.Random(4, 6), times 1.5 and truncated with the helm.
				foreach (Actor Actor in FireReceivers) {
					if (!Actor.HasTag ("FireImmune") && !Actor.IsPlayer()) {
						int num = Rules.Random (4, 6);
						if (!Actor.IsPlayer() && Player.HasPart ("AccessorymodHelmOfFlames"))
							num = (int)(num * 1.5f);
						Actor.GetPart<Combat>().Health -= num;
					}
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Registers no events, and FireEvent returns true for everything.
	/// </summary>
	public class WeaponmodChargingPike : IPart
	{
		public WeaponmodChargingPike ()
		{
		}
		
		public override void Register (Actor Object)
		{
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			return true;
		}
	}
	
	public class WeaponmodDancingDagger : IPart
	{
		public WeaponmodDancingDagger ()
		{
		}
		
		public override void Register (Actor Object)
		{
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			return true;
		}
	}
	
	public class WeaponmodBoomerangBow : IPart
	{
		public WeaponmodBoomerangBow ()
		{
		}
		
		public override void Register (Actor Object)
		{
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			return true;
		}
	}
	
	public class WeaponmodFireStar : IPart
	{
		public WeaponmodFireStar ()
		{
		}
		
		public override void Register (Actor Object)
		{
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			return true;
		}
	}
	
	public class WeaponmodBloodletter : IPart
	{
		public WeaponmodBloodletter ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "KilledWithBite");
		}
		
		/// <summary>
		/// Returns true for KilledWithBite and for every other event, without changing any state.
		/// </summary>
		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "KilledWithBite") {
			}
			return true;
		}
	}
	
	public class WeaponmodGrapplingFork : IPart
	{
		public WeaponmodGrapplingFork ()
		{
		}
		
		public override void Register (Actor Object)
		{
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			return true;
		}
	}
	
	public class WeaponmodCupidsBow : IPart
	{
		public WeaponmodCupidsBow ()
		{
		}
		
		public override void Register (Actor Object)
		{
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			return true;
		}
	}
	
	/// <summary>
	/// Its GetText string is its only content: Register subscribes to nothing and FireEvent returns
	/// true.
	/// </summary>
	public class WeaponmodManyheads : IPart
	{
		public WeaponmodManyheads ()
		{
		}
		
		public override void Register (Actor Object)
		{
		}
		
		public static string GetText ()
		{
			return "Pitch Fork throws a pitchfork in each direction.";
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			return true;
		}
	}
	
	public class WeaponmodCropDuster : IPart
	{
		public WeaponmodCropDuster ()
		{
		}
		
		public override void Register (Actor Object)
		{
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			return true;
		}
	}
}
