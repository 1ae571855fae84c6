/*
 * Owns the town's cell grid, a ground-tile character per cell saved in the gamestate, and the
 * registry of placed buildings. Init must run first; Create then fills one column of cells at a
 * time and sets each cell's Floor from the ground string. Registering or unregistering a building
 * updates BuildingsByID and TownController.Instance.BuildingMap, which is keyed by blueprint, and
 * then rewrites the saved "Buildings" string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace QualeVel
{
	public class TownMap
	{
		/// <summary>
		/// A cell's Floor is the index of its character here; CharToSpriteID maps the same
		/// characters to sprites.
		/// </summary>
		public static char[] GroundChars = new char[] { '1', '2', '3', '4', '5', '6', 'W' };

		// Columns of the river as laid out by TownController.CreateRiver (x < MapWidth - 3)
		const int RiverColumns = 27;

		public int Width;
		public int Height;
		public TownCell[,] Cells;
		public Dictionary<string, Actor> BuildingsByID = new Dictionary<string, Actor>();

		char[] Ground;

		public TownMap()
		{
		}

		// Rows are staggered half-height diamonds, so there are twice as many rows as the height asked for.
		public void Init(int _Width, int _Height)
		{
			Width = _Width;
			Height = _Height * 2;
			Cells = new TownCell[Width, Height];
			BuildingsByID = new Dictionary<string, Actor>();

			string Saved = Rules.GetGamestateString("TownGround", string.Empty);
			// Height is already doubled at this point: Init(30, 20) expects 30 * 40 = 1200
			// characters, and a save of any other length is regenerated.
			if (Saved.Length == Width * Height)
			{
				Ground = Saved.ToCharArray();
			}
			else
			{
				Ground = new char[Width * Height];
				for (int i = 0; i < Ground.Length; i++)
				{
					// Rules.Random(0, 3) reaches only the first four entries, so fresh ground is
					// all grass; paths and puddles come only from SetGroundTileAt or a saved
					// string.
					Ground[i] = GroundChars[Rules.Random(0, 3)];
				}
				SaveGround();
			}
		}

		public void Create(int Column)
		{
			for (int Y = 0; Y < Height; Y++)
			{
				Cells[Column, Y] = new TownCell(this, Column, Y);
				// A saved character outside GroundChars gives IndexOf -1, which is clamped to
				// Floor 0.
				Cells[Column, Y].Floor = Math.Max(0, Array.IndexOf(GroundChars, GetGroundTileAt(Column, Y)));
			}
		}

		public TownCell GetCell(int x, int y)
		{
			// Off-map coordinates return null, as does any column that Create has not filled yet.
			if (x < 0 || y < 0 || x >= Width || y >= Height)
			{
				return null;
			}
			return Cells[x, y];
		}

		public TownCell RandomCell()
		{
			return Cells[Rules.Random(0, Width - 1), Rules.Random(0, Height - 1)];
		}

		public char GetGroundTileAt(int x, int y)
		{
			// The index is row-major: with Width 30, (3, 2) is index 63.
			return Ground[y * Width + x];
		}

		public void SetGroundTileAt(int x, int y, char c)
		{
			Ground[y * Width + x] = c;
			// Every single tile change rewrites the whole saved string.
			SaveGround();
		}

		void SaveGround()
		{
			Rules.SetGamestateString("TownGround", new string(Ground));
		}

		public static string CharToSpriteID(char c)
		{
			switch (c)
			{
				case '2': return "TownTileAtlas1,tile_grass_b";
				case '3': return "TownTileAtlas1,tile_grass_c";
				case '4': return "TownTileAtlas1,tile_grass_d";
				case '5': return "TownTileAtlas1,tile_clay_path";
				case '6': return "TownTileAtlas1,tile_stone_path";
				case 'W': return "TownTileAtlas1,tile_puddle";
				default: return "TownTileAtlas1,tile_grass_a";
			}
		}

		// Mirrors the cells TownController.CreateRiver fills with water (x = 14 is the bridge)
		public static bool InRiver(int x, int y)
		{
			if (x < 0 || x >= RiverColumns || x == 14)
			{
				return false;
			}
			// Example: x = 3 covers y = 7 and 6; x = 20 adds 6 and covers 47 and 46; x = 15 covers
			// only 37.
			int Offset = x > 14 ? 6 : 0;
			if (y == x * 2 + Offset + 1)
			{
				return true;
			}
			return y == x * 2 + Offset && x != 15;
		}

		public void RegisterBuilding(Actor A)
		{
			BuildingsByID[A.ID] = A;

			Dictionary<string, List<Actor>> BuildingMap = TownController.Instance.BuildingMap;
			if (!BuildingMap.ContainsKey(A.Blueprint))
			{
				BuildingMap.Add(A.Blueprint, new List<Actor>());
			}
			// Registering the same actor again still leaves only one entry.
			if (!BuildingMap[A.Blueprint].Contains(A))
			{
				BuildingMap[A.Blueprint].Add(A);
			}
			SaveBuildings();
		}

		// A moved building keeps its other BuildingMap entries (e.g. "Tree"); a destroyed one loses them all
		public void UnregisterBuilding(Actor A)
		{
			BuildingsByID.Remove(A.ID);

			Dictionary<string, List<Actor>> BuildingMap = TownController.Instance.BuildingMap;
			// The keys are copied because removing from the dictionary while enumerating it would
			// throw.
			foreach (string Key in new List<string>(BuildingMap.Keys))
			{
				if (Key == A.Blueprint || A.Dead)
				{
					BuildingMap[Key].Remove(A);
					// Emptied lists are dropped, so a missing key means there is no building of
					// that blueprint.
					if (BuildingMap[Key].Count == 0)
					{
						BuildingMap.Remove(Key);
					}
				}
			}
			SaveBuildings();
		}

		public bool IsRegistered(Actor A)
		{
			Actor Registered;
			// The comparison is by reference, so another actor reusing the ID does not count.
			return A.ID != null && BuildingsByID.TryGetValue(A.ID, out Registered) && Registered == A;
		}

		// "x.y.Blueprint.ID," for every placed building, read back by TownController.Setup
		public void SaveBuildings()
		{
			StringBuilder SB = new StringBuilder();
			foreach (Actor A in BuildingsByID.Values)
			{
				// Every registered building must have a CurrentCell; entries follow the
				// dictionary's enumeration order.
				SB.Append(A.CurrentCell.x).Append('.').Append(A.CurrentCell.y).Append('.').Append(A.Blueprint).Append('.').Append(A.ID).Append(',');
			}
			Rules.SetGamestateString("Buildings", SB.ToString());
		}
	}
}
