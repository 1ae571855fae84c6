/*
 * Armor modifier parts attach to an actor, subscribe to actor events in Register through
 * RegisterPartEvent, and react in FireEvent. They can heal the wearer, throw pumpkin bombs,
 * teleport it away from an attack or loose lightning at nearby actors. Each handler compares E.ID
 * with the event it registered and returns true, except after a successful teleport dodge, when
 * the BeforeBeingAttacked handlers return false. Static GetText methods return display strings for
 * the mods that have them. Health changes go straight through the actor's Combat part.
 */
namespace QualeVel.Parts
{
    using QualeVel.Particles;
	using System; 
 	using System.Collections.Generic; 
	using UnityEngine;
    using Wintellect.PowerCollections;
	
	/// <summary>
	/// Carries only a description string; Register subscribes to nothing and FireEvent returns true
	/// for every event.
	/// </summary>
	public class ArmormodVitality : IPart
	{
		public ArmormodVitality ()
		{
		}
		
		public override void Register (Actor Object)
		{
		}
		
		public static string GetText ()
		{
			return "+15 HP";
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			return true;
		}
	}
	
	
	/// <summary>
	/// Subscribes to no events and takes no action in FireEvent.
	/// </summary>
	public class ArmormodSlimedodging : IPart
	{
		public ArmormodSlimedodging ()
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
	
	public class ArmormodPotter : IPart
	{
		public ArmormodPotter ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "JarDestroyed");
		}
		
		public static string GetText ()
		{
			return "+5 HP\n\nHeal 2-3 HP whenever you break a pot.";
		}
		
		/// <summary>
		/// On JarDestroyed, adds a Rules.Random(2, 3) roll to the parent actor's Combat health,
		/// after a percentage roll compared against 100; any other event ID falls through to return
		/// true.
		/// </summary>
		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "JarDestroyed") {
				if (Rules.Random (1, 100) <= 100)
					ParentObject.GetPart<Combat>().Health += Rules.Random (2, 3);
			}
			return true;
		}
	}	
	
	public class ArmormodMasterPotter : IPart
	{
		public ArmormodMasterPotter ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "JarDestroyed");
		}
		
		public static string GetText ()
		{
			return "+5 HP\n\nHeal 3-4 HP whenever you break a pot";
		}
		
		/// <summary>
		/// Same flow as ArmormodPotter, but the heal is a Rules.Random(3, 4) roll.
		/// </summary>
		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "JarDestroyed") {
				if (Rules.Random (1, 100) <= 100)
					ParentObject.GetPart<Combat>().Health += Rules.Random (3, 4);
			}
			return true;
		}
	}
	
	public class ArmormodPumpkinSack : IPart
	{
		public ArmormodPumpkinSack ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "AfterAttacked");
		}
		
		/// <summary>
		/// Static, so it works from AdventureController's player rather than from ParentObject. The
		/// bomb count equals the PumpkinBomb ability level when that level is at least 1, else one;
		/// at level 3 the loop runs three times. Each pass asks for a random empty cell adjacent to
		/// the player and skips the bomb when none is returned, so fewer than Times bombs may land.
		/// Each placed bomb gets a Placed event, and the poof sound plays once after the loop even
		/// if nothing was placed.
		/// </summary>
		public static void ThrowABomb()
		{
			Actor Player = AdventureController.Controller.Player;
			int Times = 1;
			if (AdventureController.Controller.PlayerClass.AbilitiesByCommand["PumpkinBomb"].Level >= 1) {
				Times = AdventureController.Controller.PlayerClass.AbilitiesByCommand["PumpkinBomb"].Level;
			}
			for (int I = 0; I < Times; I++) {
				Cell Cell = Player.CurrentCell.GetRandomAdjacentEmptyCell(1);
				
				if (Cell != null)
					Cell.AddActor("PumpkinBomb").FireEvent("Placed");
			}
			Player.PlaySound("poof");
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			// Each AfterAttacked event has a 50-in-100 roll to throw bombs.
			if (E.ID == "AfterAttacked") {
				if (Rules.Random(1, 100) <= 50)
					ThrowABomb ();
			}
			return true;
		}
	}

	
	public class ArmormodMongoose : IPart
	{
		public ArmormodMongoose ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "BeforeBeingAttacked");
		}
		
		public static string GetText ()
		{
			return "40% chance to ignore an attack and teleport you to a random space.";
		}

		/// <summary>
		/// Gathers cells within a square of side 2*Radius+1 around the actor (13 by 13 for the
		/// default 6) that exist, hold no combat object and are unoccupied. A candidate is dropped
		/// when a neighbour holds a combat object other than the actor while the candidate reports
		/// IsEmpty. Returns false after moving the actor to a random candidate, and true when no
		/// candidate exists and nothing moved.
		/// </summary>
		public static bool BlinkObject (Actor TargetActor, int Radius = 6)
		{
			List<Cell> PossibleBlinkTiles = new List<Cell> ();
			
			for (int X = -Radius; X <= Radius; X++)
				for (int Y = -Radius; Y <= Radius; Y++) {
					Cell Cell = TargetActor.CurrentCell.ParentMap.GetCell (TargetActor.CurrentCell.x + X, TargetActor.CurrentCell.y + Y);
					
					if (Cell != null && Cell.CombatObject == null && Cell.IsUnoccupied()) {
						bool Valid = true;
						foreach (Cell Cell2 in Cell.GetAdjacentCells()) {
							if (Cell2 != null && Cell2.CombatObject != null && Cell2.CombatObject != TargetActor && !PossibleBlinkTiles.Contains (Cell) && Cell.IsEmpty ()) {
								Valid = false;
								break;
							}
						}
						if (Valid && !PossibleBlinkTiles.Contains (Cell))
							PossibleBlinkTiles.Add (Cell);
					}
				}
			
			if (PossibleBlinkTiles.Count > 0) {
				Cell[] Cells = Algorithms.RandomShuffle (PossibleBlinkTiles);

				TargetActor.CurrentCell.RemoveActor (TargetActor);
				
				// The index runs from 0 to Length-1, so any shuffled candidate can be chosen; the
				// actor was removed from its old cell just before this add.
				Cells [Rules.Random (0, Cells.Length - 1)].AddActor (TargetActor);
				
				TargetActor.PlaySound ("teleport");
				TargetActor.pPhysics.HurryWalk ();
				
				// iTween scales the skeleton root from (0, 0, 1) back to its current scale over
				// 0.5 seconds, so the actor pops in at the new cell.
				iTween.ScaleFrom (TargetActor.pPhysics.Skeleton.SkeletonRoot, new UnityEngine.Vector3 (0f, 0f, 1f), 0.5f, true);
				return false;
			}
			return true;
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			// A 40-in-100 roll; when it passes and BlinkObject moved the actor, the handler
			// returns false. If the roll fails or no free cell was found, it returns true.
			if (E.ID == "BeforeBeingAttacked") {
				if (Rules.Random (1, 100) <= 40 && !BlinkObject (ParentObject))
					return false;
			}
			return true;
		}
	}
	
	public class ArmormodTumbleweedVest : IPart
	{
		public ArmormodTumbleweedVest ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "AfterArcherRoll");
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			// Every AfterArcherRoll adds one point of health.
			if (E.ID == "AfterArcherRoll") {
				ParentObject.GetPart<Combat>().Health += 1;
			}
			return true;
		}
	}
	
	public class ArmormodStormguard : IPart
	{
		public ArmormodStormguard ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "AfterAttacked");
		}
		
		public static string GetText ()
		{
			return "+10 HP\n\nWhenever you are attacked, 40% chance to shoot bolts of lightning that deal 3-4 damage.";
		}
		
		/// <summary>
		/// Walks a random path from Source's cell. At each step it tries the cardinal directions in
		/// a random order and takes the first neighbour that is walkable and not yet on the path.
		/// The walk ends after Length steps or when no such neighbour exists. Combat objects on
		/// stepped cells are gathered once each per call.
		/// </summary>
		public void Bolt (Actor Source, string Direction, int Length) {
			List<Actor> AllObjects = new List<Actor> ();
			List<Cell> TestCells = new List<Cell> ();
			Cell ExamineCell = Source.CurrentCell;
			// With Length 6, TestCells records the start cell plus five stepped cells. The sixth
			// step still moves ExamineCell and can gather an object, but the loop ends before that
			// cell is recorded.
			while (Length > 0) {
				TestCells.Add (ExamineCell);
				bool Found = false;
				foreach (string Dir in Rules.GetRandomCardinalDirections()) {
					Cell LookNext = ExamineCell.GetCellFromDirection (Dir);
					if (LookNext != null) {
						if (!TestCells.Contains (LookNext) && LookNext.IsWalkable ()) {
							if (LookNext.CombatObject != null && !AllObjects.Contains (LookNext.CombatObject)) {
								AllObjects.Add (LookNext.CombatObject);
							}
							ExamineCell = LookNext;
							Found = true;
							break;
						}
					}
				}
				if (!Found) {
					break;
				}
				Length--;
			}
			List<Vector3> Coords = new List<Vector3> ();
			foreach (Cell Cell in TestCells) {
				Coords.Add (Cell.Center + new UnityEngine.Vector3 (0, 0, -500));
			}
			foreach (Actor Actor in AllObjects) {
				// Damage goes only to actors whose IsHostile result differs from the source's, so
				// actors on the wearer's side are spared.
				if (Actor.IsHostile() != Source.IsHostile()) {
					Actor.GetPart<Combat>().Health -= Rules.Random (3, 4);
				}
			}
			LightningBolt.Bolt (string.Empty, Coords, 0.75f, 12f, 12f, 12f, 24);
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "AfterAttacked") {
				Actor Attacker = E.GetParameter<Actor> ("Attacker");
				
				// On a 40-in-100 roll, plays one zap sound and runs four separate walks of length
				// 6 from the Player's cell. Each call keeps its own AllObjects list, so an enemy
				// found on several paths takes damage once per path.
				if (Rules.Random (1, 100) <= 40) {
					SoundManager.PlaySound("zap");
					Bolt (Player, "N", 6);
					Bolt (Player, "S", 6);
					Bolt (Player, "E", 6);
					Bolt (Player, "W", 6);
				}
			}
			return true;
		}
	}
	
	public class ArmormodVanishing : IPart
	{
		public ArmormodVanishing ()
		{
		}
		
		public override void Register (Actor Object)
		{
			Object.RegisterPartEvent (this, "BeforeBeingAttacked");
		}
		
		public static string GetText ()
		{
			return "30% chance to ignore an attack and teleport you to a random space.";
		}
		
		/// <summary>
		/// Same teleport search as ArmormodMongoose.BlinkObject: returns false after moving the
		/// actor, and true when no candidate cell exists.
		/// </summary>
		public static bool BlinkObject (Actor TargetActor, int Radius = 6)
		{
			List<Cell> PossibleBlinkTiles = new List<Cell> ();
			
			for (int X = -Radius; X <= Radius; X++)
				for (int Y = -Radius; Y <= Radius; Y++) {
					Cell Cell = TargetActor.CurrentCell.ParentMap.GetCell (TargetActor.CurrentCell.x + X, TargetActor.CurrentCell.y + Y);
					
					if (Cell != null && Cell.CombatObject == null && Cell.IsUnoccupied()) {
						bool Valid = true;
						foreach (Cell Cell2 in Cell.GetAdjacentCells()) {
							if (Cell2 != null && Cell2.CombatObject != null && Cell2.CombatObject != TargetActor && !PossibleBlinkTiles.Contains (Cell) && Cell.IsEmpty ()) {
								Valid = false;
								break;
							}
						}
						if (Valid && !PossibleBlinkTiles.Contains (Cell))
							PossibleBlinkTiles.Add (Cell);
					}
				}
			
			if (PossibleBlinkTiles.Count > 0) {
				Cell[] Cells = Algorithms.RandomShuffle (PossibleBlinkTiles);

				TargetActor.CurrentCell.RemoveActor (TargetActor);
				
				Cells [Rules.Random (0, Cells.Length - 1)].AddActor (TargetActor);
				
				TargetActor.PlaySound ("teleport");
				TargetActor.pPhysics.HurryWalk ();
				
				iTween.ScaleFrom (TargetActor.pPhysics.Skeleton.SkeletonRoot, new UnityEngine.Vector3 (0f, 0f, 1f), 0.5f, true);
				return false;
			}
			return true;
		}
		
		public override bool FireEvent (ActorEvent E)
		{
			// A 30-in-100 roll; returns false only when the roll passes and the actor was moved.
			if (E.ID == "BeforeBeingAttacked") {
				if (Rules.Random (1, 100) <= 30 && !BlinkObject (ParentObject))
					return false;
			}
			return true;
		}
	}
}
