/*
 * A single diamond of the town grid: it places actors at its screen position, finds neighbours
 * across staggered rows and records which building covers it. Adding an actor that counts as a
 * town building stamps its footprint into every covered cell's Building and registers it with the
 * TownMap. RemoveActor undoes both, but only while the map still holds that actor and it still
 * sits in this cell. Kosher combines the footprint and river tests used when placing buildings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace QualeVel
{
	public class TownCell : Cell
	{
		public static string[] WalkDirections = new string[] { "NE", "NW", "SE", "SW" };

		public TownMap Map;
		public Actor Building;

		// Quads are 64x32 diamonds; odd rows sit half a quad to the right. Nearer rows (smaller y) have smaller z.
		public TownCell(TownMap _Map, int _x, int _y)
		{
			Map = _Map;
			x = _x;
			y = _y;
			// Example: cell (2, 3) is on an odd row, so Center is (2*64 + 32, 3*16 + 16, 1000 +
			// 120) = (160, 64, 1120).
			Center = new Vector3(x * 64 + (y % 2 == 1 ? 32 : 0), y * 16 + 16, 1000 + y * 40);
		}

		public override bool AnimateContents()
		{
			return true;
		}

		public TownCell GetIsoCellFromDirection(string Direction)
		{
			int nx = x;
			int ny = y;
			// Diagonal steps change the row by one but change the column only on one row parity.
			// From even (5, 2), NE is (5, 3) and NW is (4, 3); from odd (5, 3), NE is (6, 4) and
			// NW is (5, 4). An unknown direction returns this cell.
			bool bOdd = y % 2 == 1;

			if (Direction == "N")
			{
				ny += 2;
			}
			else if (Direction == "S")
			{
				ny -= 2;
			}
			else if (Direction == "E")
			{
				nx++;
			}
			else if (Direction == "W")
			{
				nx--;
			}
			else if (Direction == "NE")
			{
				nx += bOdd ? 1 : 0;
				ny++;
			}
			else if (Direction == "NW")
			{
				nx -= bOdd ? 0 : 1;
				ny++;
			}
			else if (Direction == "SE")
			{
				nx += bOdd ? 1 : 0;
				ny--;
			}
			else if (Direction == "SW")
			{
				nx -= bOdd ? 0 : 1;
				ny--;
			}

			return Map.GetCell(nx, ny);
		}

		// Footprint of an xs by ys building whose front corner is this cell: xs cells up the NE edge, ys up the NW edge
		public List<TownCell> GetIsoBlock(int xs, int ys)
		{
			List<TownCell> Result = new List<TownCell>();
			TownCell Row = this;
			for (int i = 0; i < xs && Row != null; i++)
			{
				TownCell C = Row;
				for (int j = 0; j < ys && C != null; j++)
				{
					Result.Add(C);
					// A footprint running off the map stops at the edge, so the block can hold
					// fewer than xs * ys cells.
					C = C.GetIsoCellFromDirection("NW");
				}
				Row = Row.GetIsoCellFromDirection("NE");
			}
			return Result;
		}

		public bool Kosher()
		{
			return Building == null && !TownMap.InRiver(x, y);
		}

		public TownCell GetRandomAdjacentCell()
		{
			List<TownCell> Result = new List<TownCell>();
			// Only the diagonals are used: they are the neighbours whose diamonds share an edge
			// with this one.
			foreach (string Direction in WalkDirections)
			{
				TownCell C = GetIsoCellFromDirection(Direction);
				if (C != null)
				{
					Result.Add(C);
				}
			}
			if (Result.Count == 0)
			{
				return null;
			}
			return Result[Rules.Random(0, Result.Count - 1)];
		}

		static bool HasFootprint(Actor A)
		{
			return A.GetBlueprint().HasTag("TownSize");
		}

		static bool IsTownBuilding(Actor A)
		{
			// Actors with only a Building part are registered but stamp no cells, because
			// AddActorImages needs the TownSize tag.
			return A.ID != null && (HasFootprint(A) || A.HasPart("Building"));
		}

		public void AddActorImages(Actor A)
		{
			if (!HasFootprint(A))
			{
				return;
			}
			// The footprint is anchored at this cell, so this must be the building's own cell.
			foreach (TownCell C in GetIsoBlock(A.IsoX, A.IsoY))
			{
				C.Building = A;
			}
		}

		public void RemoveActorImages(Actor A)
		{
			if (!HasFootprint(A))
			{
				return;
			}
			foreach (TownCell C in GetIsoBlock(A.IsoX, A.IsoY))
			{
				// Cells now claimed by another building are left alone.
				if (C.Building == A)
				{
					C.Building = null;
				}
			}
		}

		public override Actor AddActor(Actor A)
		{
			if (A.bDestroyed)
			{
				return A;
			}

			A.CurrentCell = this;
			if (!Actors.Contains(A))
			{
				Actors.Add(A);
			}

			ActorBlueprint Blueprint = A.GetBlueprint();
			// Invariant culture reads "0.5" the same in every locale; a non-numeric tag makes
			// Convert.ToSingle throw.
			float XOffset = Convert.ToSingle(Blueprint.GetTag("XCellOffset", "0"), CultureInfo.InvariantCulture);
			float YOffset = Convert.ToSingle(Blueprint.GetTag("YCellOffset", "0"), CultureInfo.InvariantCulture);
			float ZOffset = Convert.ToSingle(Blueprint.GetTag("ZCellOffset", "0"), CultureInfo.InvariantCulture);
			A.pPhysics.Position = Center + new Vector3(XOffset, YOffset, ZOffset);

			if (IsTownBuilding(A))
			{
				AddActorImages(A);
				Map.RegisterBuilding(A);
			}
			return A;
		}

		// Called again by the CurrentCell setter and Actor.Destroy, so it must be safe to repeat
		public override void RemoveActor(Actor A)
		{
			Actors.Remove(A);
			// After the first call the actor is no longer registered, so repeats only do a no-op
			// List.Remove; an actor that already sits in another cell keeps its registration.
			if (Map.IsRegistered(A) && A.CurrentCell == this)
			{
				RemoveActorImages(A);
				Map.UnregisterBuilding(A);
			}
		}
	}
}
