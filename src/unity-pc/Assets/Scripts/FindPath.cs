/*
 * A* search over a map's grid in four-way steps, weighted by Map.NavigationMap, which
 * CalculateNavigationMap rebuilds for the moving actor before each search. PerformPathfind2 fills
 * the instance's Directions and Cells with one entry per step, the direction taken and the cell it
 * enters, leaving out the start cell, and copies both into an optional Path. NavigationWeight and
 * Path are plain holders.
 */
using System;
using System.Collections.Generic;

namespace QualeVel
{
	public class NavigationWeight
	{
		public int Weight;
	}

	public class Path
	{
		public List<Cell> Cells = new List<Cell>();
		public List<string> Directions = new List<string>();
	}

	// A* over Map.NavigationMap, in the four compass directions.
	public class FindPath
	{
		public static Actor MagicArrow;

		const int LimitedSearch = 1000;
		static readonly string[] Steps = new string[] { "N", "E", "S", "W" };

		public List<string> Directions = new List<string>();
		public List<Cell> Cells = new List<Cell>();
		public bool bFound;

		class Node
		{
			public Cell C;
			public Node Parent;
			public string Direction;
			public int G;
			public int F;
		}

		public bool PerformPathfind2(Map M, int sx, int sy, int tx, int ty, Actor Looker, bool _bUnlimited = false, bool _bAddNoise = false, bool _bIgnoreCreatures = false, Path _Result = null, bool _bStopAdjacent = false)
		{
			Directions.Clear();
			Cells.Clear();
			bFound = false;

			Cell Start = M.GetCell(sx, sy);
			Cell Target = M.GetCell(tx, ty);
			if (Start == null || Target == null || Looker == null)
			{
				return false;
			}

			M.CalculateNavigationMap(Looker, _bAddNoise);
			// Weights at or above Max block a cell; Frog actors get 99, so a weight of exactly 99
			// blocks them too.
			int Max = (Looker.Blueprint == "Frog") ? 99 : 100;

			Dictionary<Cell, Node> Open = new Dictionary<Cell, Node>();
			HashSet<Cell> Closed = new HashSet<Cell>();
			Node First = new Node();
			First.C = Start;
			First.F = Distance(Start, Target);
			Open.Add(Start, First);

			Node Goal = null;
			int Expanded = 0;
			while (Open.Count > 0)
			{
				Node Current = null;
				foreach (Node N in Open.Values)
				{
					// Ties on F go to the node with the higher G, which has the smaller estimate
					// left to the target.
					if (Current == null || N.F < Current.F || (N.F == Current.F && N.G > Current.G))
					{
						Current = N;
					}
				}
				Open.Remove(Current.C);
				Closed.Add(Current.C);

				if (Current.C == Target || (_bStopAdjacent && Distance(Current.C, Target) == 1))
				{
					Goal = Current;
					break;
				}

				Expanded++;
				// Without _bUnlimited the search stops after 1000 expansions and returns false.
				if (!_bUnlimited && Expanded > LimitedSearch)
				{
					break;
				}

				foreach (string D in Steps)
				{
					Cell Next = Current.C.GetCellFromDirection(D);
					if (Next == null || Closed.Contains(Next))
					{
						continue;
					}
					int Weight = M.NavigationMap[Next.x, Next.y].Weight;
					// The target is entered whatever its weight; with _bIgnoreCreatures a weight
					// of exactly 99 costs nothing.
					if (Next != Target)
					{
						if (Weight >= Max)
						{
							continue;
						}
						if (_bIgnoreCreatures && Weight == 99)
						{
							Weight = 0;
						}
					}
					else
					{
						Weight = 0;
					}
					// A step costs 1 plus its weight, with negative weights counted as 0, so
					// entering a weight-5 cell costs 6.
					int G = Current.G + 1 + Math.Max(0, Weight);
					if (_bAddNoise)
					{
						G += Rules.Random(0, 2);
					}
					Node Known;
					if (Open.TryGetValue(Next, out Known))
					{
						// An open cell is updated only when this route is strictly cheaper.
						if (G >= Known.G)
						{
							continue;
						}
					}
					else
					{
						Known = new Node();
						Known.C = Next;
						Open.Add(Next, Known);
					}
					Known.Parent = Current;
					Known.Direction = D;
					Known.G = G;
					Known.F = G + Distance(Next, Target);
				}
			}

			if (Goal == null)
			{
				return false;
			}

			// The loop stops before the start node, so when the start is the goal both lists are
			// empty and the search still returns true.
			for (Node N = Goal; N.Parent != null; N = N.Parent)
			{
				Directions.Insert(0, N.Direction);
				Cells.Insert(0, N.C);
			}
			bFound = true;

			if (_Result != null)
			{
				_Result.Directions = new List<string>(Directions);
				_Result.Cells = new List<Cell>(Cells);
			}
			return true;
		}

		/// <summary>
		/// Manhattan distance; before noise, each step costs at least 1, so it never overestimates
		/// the cost left.
		/// </summary>
		static int Distance(Cell A, Cell B)
		{
			return Math.Abs(A.x - B.x) + Math.Abs(A.y - B.y);
		}
	}
}
