/*
 * Holds a grid of Cell objects indexed [x, y], a NavigationMap of the same size, and the code that
 * turns each cell's Wall and Floor codes into layered sprites. Init must run first: it allocates
 * both arrays and fills every cell, and every other method indexes Cells directly. Simplify may
 * then mark solid interiors as 255. The Create coroutine builds each cell's WallSkeleton from
 * sprites made by PrepFloor, all parented under one shared static "[Tiles]" object. During play,
 * CalculateVisibility marks cells visible using the Bresenham walk in CalculateLOS, and Destroy
 * tears every cell down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wintellect.PowerCollections;

namespace QualeVel {
	public class Map {
		/// <summary>
		/// World units per grid step. PrepFloor and Create place cell x at -(Width / 2) * 63 + x *
		/// 63, so the grid is centred on the origin. With Width 40, x = 0 lands at -1260 and x = 20
		/// at 0.
		/// </summary>
		public const float CellTileWidth = 63.0f;
		public const float CellTileHeight = 63.0f;

		/// <summary>
		/// Default atlas for wood walls, trees, shadows, and any FloorImage that has no comma.
		/// </summary>
		public const string ForestAtlasName = "DungeonAtlas1";

		/// <summary>
		/// After Init every element is non-null and knows its own x, y and ParentMap.
		/// </summary>
		public Cell[,] Cells;
		public int Width;
		public int Height;
		public int Depth;
		public List<MapRoom> Rooms = new List<MapRoom>();
		/// <summary>
		/// Either a bare tile name looked up in ForestAtlasName, or an "Atlas,Tile" pair. Create
		/// splits the pair on commas and uses only the first two parts.
		/// </summary>
		public string FloorImage = "tile_ground_grass";
		/// <summary>
		/// Create tests this with substring Contains, so "BogMap1" also matches a longer name that
		/// contains it. It must be non-null whenever a cell uses a Wall or Floor code whose branch
		/// reads it.
		/// </summary>
		public string Builders;

		/// <summary>
		/// Parallel to Cells. CalculateNavigationMap rewrites every entry from the matching cell.
		/// </summary>
		public NavigationWeight[,] NavigationMap;

		/// <summary>
		/// Walks AllCells with x as the outer loop, so the first match in column order wins.
		/// Returns null when no cell holds the blueprint.
		/// </summary>
		public Actor FindObject(string Blueprint) {
			foreach (Cell C in AllCells) {
				if (C.HasActor(Blueprint))
					return C.GetActorWithBlueprint(Blueprint);
			}
			return null;
		}

		/// <summary>
		/// Same search over a shuffled copy of the cell list from PowerCollections, so repeated
		/// calls can return different matching actors.
		/// </summary>
		public Actor FindRandomObject(string Blueprint) {
			foreach (Cell C in Algorithms.RandomShuffle(AllCells)) {
				if (C.HasActor(Blueprint))
					return C.GetActorWithBlueprint(Blueprint);
			}
			return null;
		}

		/// <summary>
		/// The argument is passed as a part name. Returns the first actor from the first cell, in
		/// column order, whose HasActorWithPart is true, or null if no cell has one.
		/// </summary>
		public Actor FindObjectWithPart(string Blueprint) {
			foreach (Cell C in AllCells) {
				if (C.HasActorWithPart(Blueprint))
					return C.GetActorWithPart(Blueprint)[0];
			}
			return null;
		}

		/// <summary>
		/// Builds a fresh list on every access by scanning Width × Height cells. Loops that read it
		/// repeatedly should keep their own copy.
		/// </summary>
		public List<Cell> AllCells {
			get {
				List<Cell> Result = new List<Cell>();
				for (int x = 0; x < Width; ++x)
					for (int y = 0; y < Height; ++y)
						if (Cells[x, y] != null)
							Result.Add(Cells[x, y]);
				return Result;
			}
		}

		/// <summary>
		/// Collects at most one actor per cell, namely whatever GetActorWithBlueprint returns.
		/// Further actors with the same blueprint in one cell are not added.
		/// </summary>
		public List<Actor> GetActors(string Blueprint) {
			List<Actor> Results = new List<Actor>();
			for (int x = 0; x < Width; ++x) {
				for (int y = 0; y < Height; ++y) {
					if (Cells[x, y] != null) {
						Actor A = Cells[x, y].GetActorWithBlueprint(Blueprint);
						if (A != null)
							Results.Add(A);
					}
				}
			}
			return Results;
		}

		/// <summary>
		/// Sets Wall to 255 on every cell whose 3×3 neighbourhood, including itself and clipped at
		/// the grid edge, has no cell with Wall 0. Walls that touch open ground keep their code,
		/// while buried interior walls become 255, which Create skips entirely. Needs Init to have
		/// run, because every cell is dereferenced.
		/// </summary>
		public void Simplify() {
			int TilesRemoved = 0;
			for (int x = 0; x < Width; ++x) {
				for (int y = 0; y < Height; ++y) {
					bool ShouldBeEmptied = false;
					for (int dx = x - 1; dx <= x + 1; ++dx) {
						for (int dy = y - 1; dy <= y + 1; ++dy) {
							if (dx >= 0 && dx <= Width - 1 && dy >= 0 && dy <= Height - 1) {
								// The break leaves only the dy loop. The flag is already set, so
								// any later checks cannot change the result.
								if (Cells[dx, dy].Wall == 0) {
									ShouldBeEmptied = true;
									break;
								}
							}
						}
					}
					if (!ShouldBeEmptied) {
						Cells[x, y].Wall = 255;
						++TilesRemoved;
					}
				}
			}
		}

		/// <summary>
		/// Recomputes every navigation entry from the cell's CalculateNavigationWeight. A looker
		/// whose Blueprint is exactly "Frog" passes 99; every other looker passes 100.
		/// </summary>
		public void CalculateNavigationMap(Actor Looker, bool AddNoise) {
			for (int x = 0; x < Width; ++x) {
				for (int y = 0; y < Height; ++y) {
					if (Looker.Blueprint == "Frog")
						NavigationMap[x, y].Weight = Cells[x, y].CalculateNavigationWeight(Looker, 99);
					else
						NavigationMap[x, y].Weight = Cells[x, y].CalculateNavigationWeight(Looker, 100);
				}
			}
		}

		/// <summary>
		/// Reports whether the neighbour in direction D is visible. It returns false when there is
		/// no neighbour or the neighbour has Wall 255. GetCell returns null off the grid, so x and
		/// y must be in range before C is dereferenced.
		/// </summary>
		public bool GetVisibilityFromDirection(int x, int y, string D) {
			Cell C = GetCell(x, y);
			var cell = C.GetCellFromDirection(D);
			if (cell == null) return false;
			if (cell.Wall == 255)
				return false;
			return cell.Visible;
		}

		/// <summary>
		/// Out-of-range coordinates yield null instead of an index exception, so callers must check
		/// the result.
		/// </summary>
		public Cell GetCell(int x, int y) {
			if (x < 0)
				return null;
			if (y < 0)
				return null;
			if (x >= Width)
				return null;
			if (y >= Height)
				return null;
			return Cells[x, y];
		}

		/// <summary>
		/// Allocates fresh arrays. Every cell starts with Wall 0 and Floor 0, which is open ground,
		/// and carries its coordinates and a link back to this map.
		/// </summary>
		public void Init(int _Width, int _Height) {
			Width = _Width;
			Height = _Height;
			Cells = new Cell[Width, Height];
			NavigationMap = new NavigationWeight[Width, Height];
			for (int i = 0; i < Width; ++i) {
				for (int j = 0; j < Height; ++j) {
					NavigationMap[i, j] = new NavigationWeight();
					Cells[i, j] = new Cell();
					Cells[i, j].x = i;
					Cells[i, j].y = j;
					Cells[i, j].Wall = 0;
					Cells[i, j].Floor = 0;
					Cells[i, j].ParentMap = this;
				}
			}
		}

		/// <summary>
		/// A coroutine: it only advances when something such as StartCoroutine drives it. It fills
		/// each cell's Center and, unless Wall is 255, builds the cell's WallSkeleton. Wall codes
		/// above 0 select a wall style, and Wall 0 falls through to the Floor code.
		/// </summary>
		public IEnumerator Create() {
			int cellcount = 0;
			List<int> SwampTreeColors = new List<int>();
			// Draws Rules.Random values until three distinct ones have been collected.
			while (SwampTreeColors.Count < 3) {
				int thiscolor = Rules.Random(1, 5);
				if (!SwampTreeColors.Contains(thiscolor))
					SwampTreeColors.Add(thiscolor);
			}
			for (int x = 0; x < Width; ++x) {
				for (int y = 0; y < Height; ++y) {
					// Every 100 cells it publishes progress and yields a frame. Integer maths on a
					// 50×50 map at cellcount 1200 gives 1200 * 100 / 2500 = 48%.
					if (cellcount % 100 == 0) {
						AdventureController.Controller.LoadingStatus = "Populating map " + (cellcount * 100 / (Width * Height)) + "%";
						yield return new WaitForEndOfFrame();
					}
					++cellcount;
					// Depth grows by 10 per row and 1 per column. Cell (3, 2) gets 223. Ground
					// layers below add 500 to sit farther along z than that cell's wall sprites.
					float zPos = 200 + y * 10 + x;
					// Same centring formula as PrepFloor, then nudged by (0, 24, -9).
					Cells[x, y].Center = new Vector3(-(float)(Width / 2.0f) * CellTileWidth + (x * CellTileWidth), -(float)(Height / 2.0f) * CellTileHeight + (y * CellTileHeight), zPos);
					Cells[x, y].Center += new Vector3(0, 24, -9);
					// Cells with Wall 255 get no skeleton, no startup actor and no Visible reset.
					if (Cells[x, y].Wall != 255) {
						Cells[x, y].WallSkeleton = new Skeleton();
						Cells[x, y].WallSkeleton.bReparent = false;
						string BonusName = string.Empty;
						if (Cells[x, y].Wall > 0) {
							// Bog ground variant: each BogMap test runs in turn, so BogMap3
							// overrides BogMap2, which overrides the default of 1.
							if (Cells[x, y].Wall == 13) {
								int gray = 1;
								if (Builders.Contains("BogMap1"))
									gray = 1;
								if (Builders.Contains("BogMap2"))
									gray = 2;
								if (Builders.Contains("BogMap3"))
									gray = 3;
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("BogAtlas1", "ground" + gray.ToString() + "_tree", x, y, zPos - 0.1f + 500));
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("BogAtlas1", "tree" + Rules.Random(1, 3).ToString() + "_" + Rules.Random(1, 3).ToString(), x, y, zPos - 0.5f));
							} else if (Cells[x, y].Wall == 7) { // Swamp Trees
								// Chooses the tree tint variant the same way. The ground sprite
								// beneath it is picked at random.
								int brown = 1;
                                if (Builders.Contains("BogMap1"))
                                    brown = 1;
                                if (Builders.Contains("BogMap2"))
                                    brown = 2;
                                if (Builders.Contains("BogMap3"))
                                    brown = 3;
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("SwampTreeAtlas", "ground_" + Rules.Random(1, 3).ToString() + "_tree", x, y, zPos - 0.5f + 500));
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("SwampTreeAtlas", "tree" + Rules.Random(1, 3).ToString() + "_" + brown.ToString(), x, y, zPos - 0.5f));
							} else if (Cells[x, y].Wall == 1) { // Wood Wall
								// Wood wall: a base plus a wall-side piece raised half a tile.
								// Each extra piece is drawn toward a neighbour whose Wall is above
								// 0, to join adjacent walls. The bounds checks keep neighbour
								// reads on the grid.
								Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_ground_wood", x, y, zPos - 0.1f + 500)); // ground layer wood bedrock
								Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_wall_side", x, y + 0.5f, zPos - 0.5f + 500)); // visual wall tile base
								if (y > 0 && Cells[x, y - 1].Wall > 0) // wall above
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_wall_side", x, y, zPos - 0.6f));
								if (x > 0 && Cells[x - 1, y].Wall > 0) // wall west
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_wall_side", x - 0.5f, y + 0.5f, zPos - 0.7f));
								if (x < Width - 1 && Cells[x + 1, y].Wall > 0) // wall east
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_wall_side", x + 0.5f, y + 0.5f, zPos - 0.7f));
								if (y < Height - 1 && Cells[x, y + 1].Wall > 0) // wall below (visible from most angles)
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_wall_side", x, y + 1, zPos - 0.4f));
							} else if (Cells[x, y].Wall == 2) { // Trees
								// Ground under the tree comes from FloorImage, as an "Atlas,Tile"
								// pair when it contains a comma, so the tree sits on the map's own
								// floor.
								if (FloorImage.Contains(","))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(FloorImage.Split(',')[0], FloorImage.Split(',')[1], x, y, zPos - 0.1f + 500));
								else
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, FloorImage, x, y, zPos - 0.1f + 500)); // ground layer forest bedrock
								// Builder precedence is ClogTrees, then FallTrees, then
								// AutumnTrees, then plain. Fall trees split roughly evenly between
								// red and yellow, and autumn trees between yellow and plain.
								int tree = Rules.Random(1, 3);
								bool AutumnTrees = Builders.Contains("AutumnTrees");
								bool FallTrees = Builders.Contains("FallTrees");
								bool ClogTrees = Builders.Contains("ClogTrees");
								if (ClogTrees) {
									Cells[x, y].WallSkeleton.AddBone(PrepFloor("TutorialAtlas1", "tile_forest_tree" + tree + "_blue", x, y, zPos - 0.5f)); // tree
								} else if (FallTrees) {
									if (Rules.Random(1, 100) <= 50)
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_forest_tree" + tree + "_red", x, y, zPos - 0.5f)); // tree
									else
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_forest_tree" + tree + "_yellow", x, y, zPos - 0.5f)); // tree
								} else { 
									if (AutumnTrees) {
										if (Rules.Random(1, 100) <= 50)
											Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_forest_tree" + tree + "_yellow", x, y, zPos - 0.5f)); // tree
										else
											Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_forest_tree" + tree, x, y, zPos - 0.5f)); // tree
									} else // tree
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_forest_tree" + tree, x, y, zPos - 0.5f));
								}
								// The shadow sits three quarters of a tile lower, and at z between
								// the tree and the ground.
								Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tree_shadow", x, y - 0.75f, zPos - 0.45f)); // tree shadow
								// Bones[0] is the ground and Bones[1] the tree. Each gets every
								// colour channel drawn from about 0.7 to 1, so neighbouring tiles
								// differ slightly.
								Cells[x, y].WallSkeleton.Bones[0].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(70, 100) / 100.0f, Rules.Random(70, 100) / 100.0f, Rules.Random(70, 100) / 100.0f);
								Cells[x, y].WallSkeleton.Bones[1].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(70, 100) / 100.0f, Rules.Random(70, 100) / 100.0f, Rules.Random(70, 100) / 100.0f);
							} else if (Cells[x, y].Wall == 3) { // Cave Walls
								string Atlas = ForestAtlasName;
								string Suffix = string.Empty;
								// BlueCave is tested after RedCave, so it wins when both appear in
								// Builders.
								if (Builders.Contains("RedCave")) {
									Atlas = "RedCaveAtlas";
									Suffix = "_red";
								}
								if (Builders.Contains("BlueCave")) {
									Atlas = "BlueCaveAtlas";
									Suffix = "_blue";
								}
								int wall = Rules.Random(1, 4);
								if (FloorImage.Contains(","))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(FloorImage.Split(',')[0], FloorImage.Split(',')[1], x, y, zPos - 0.1f + 500));
								else
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, FloorImage, x, y, zPos - 0.1f + 500)); // ground layer forest bedrock
								// When the cell at y + 1 is also a Wall 3 cave, a second copy is
								// drawn 0.45 tiles toward it and slightly nearer in z, so the two
								// blocks read as one mass.
								int cavetile = Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, "cave_wall" + wall + Suffix, x, y, zPos - 0.5f));
								if (y < Height - 1 && Cells[x, y + 1].Wall == 3)
									cavetile = Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, "cave_wall" + wall + Suffix, x, y + 0.45f, zPos - 0.4f));
								Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "cave_shadow", x, y - 0.5f, zPos - 0.45f)); // wall shadow
							} else if (Cells[x, y].Wall == 4) { // Ice Cave Walls
								int wall = Rules.Random(1, 4);
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "ice_floor", x, y, zPos - 0.1f + 500));
								int cavetile = Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "ice_wall" + wall, x, y, zPos - 0.5f));
								// Ice walls repeat the cave pattern: the doubling tile is added
								// only when the cell at y + 1 has Wall code 3.
								if (y < Height - 1 && Cells[x, y + 1].Wall == 3)
									cavetile = Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "ice_wall" + wall, x, y + 0.45f, zPos - 0.4f));
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "ice_shadow", x, y - 0.5f, zPos - 0.45f));
								// Green and blue come from 95 to 100, which keeps the tint close
								// to white.
								Cells[x, y].WallSkeleton.Bones[0].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(100, 100) / 100.0f, Rules.Random(95, 100) / 100.0f, Rules.Random(95, 100) / 100.0f);
								Cells[x, y].WallSkeleton.Bones[1].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(100, 100) / 100.0f, Rules.Random(95, 100) / 100.0f, Rules.Random(95, 100) / 100.0f);
							} else if (Cells[x, y].Wall == 6) { // New Cave Walls
								int wall = Rules.Random(1, 4);
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlas3", "swamp_cave_floor", x, y, zPos - 0.1f + 500));
								int cavetile = Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlas3", "swamp_cave_wall_" + wall, x, y, zPos - 0.5f));
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlas3", "swamp_cave_shadow", x, y - 0.5f, zPos - 0.45f)); // wall shadow
							} else if (Cells[x, y].Wall == 8) { // New Frigid Cave Walls
								int wall = Rules.Random(1, 4);
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "blue_ice_floor", x, y, zPos - 0.1f + 500));
								int cavetile = Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "blue_ice_wall" + wall, x, y, zPos - 0.5f));
								if (y < Height - 1 && Cells[x, y + 1].Wall == 3)
									cavetile = Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "blue_ice_wall" + wall, x, y + 0.45f, zPos - 0.4f));
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "ice_shadow", x, y - 0.5f, zPos - 0.45f));
								Cells[x, y].WallSkeleton.Bones[0].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(100, 100) / 100.0f, Rules.Random(95, 100) / 100.0f, Rules.Random(95, 100) / 100.0f);
								Cells[x, y].WallSkeleton.Bones[1].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(100, 100) / 100.0f, Rules.Random(95, 100) / 100.0f, Rules.Random(95, 100) / 100.0f);
							} else if (Cells[x, y].Wall == 11) { // New Ice Cave Walls
								int wall = Rules.Random(1, 4);
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "ice_cave_floor", x, y, zPos - 0.1f + 500));
								int cavetile = Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "ice_cave_wall_" + wall, x, y, zPos - 0.5f));
								if (y < Height - 1 && Cells[x, y + 1].Wall == 3)
									cavetile = Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "ice_cave_wall_" + wall, x, y + 0.45f, zPos - 0.4f));
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "ice_cave_shadow", x, y - 0.5f, zPos - 0.45f)); // wall shadow
								Cells[x, y].WallSkeleton.Bones[0].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(100, 100) / 100.0f, Rules.Random(95, 100) / 100.0f, Rules.Random(95, 100) / 100.0f);
								Cells[x, y].WallSkeleton.Bones[1].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(100, 100) / 100.0f, Rules.Random(95, 100) / 100.0f, Rules.Random(95, 100) / 100.0f);
							}  else if (Cells[x, y].Wall == 10) { // New Glassy Purple Ice Cave Walls
								int wall = Rules.Random(1, 4);
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "purple_ice_cave_floor", x, y, zPos - 0.1f + 500));
								int cavetile = Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "purple_ice_cave_wall_" + wall, x, y, zPos - 0.5f));
								if (y < Height - 1 && Cells[x, y + 1].Wall == 3)
									cavetile = Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "purple_ice_cave_wall_" + wall, x, y + 0.45f, zPos - 0.4f));
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("DungeonAtlasIce", "ice_cave_shadow", x, y - 0.5f, zPos - 0.45f)); // wall shadow
								Cells[x, y].WallSkeleton.Bones[0].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(100, 100) / 100.0f, Rules.Random(95, 100) / 100.0f, Rules.Random(95, 100) / 100.0f);
								Cells[x, y].WallSkeleton.Bones[1].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(100, 100) / 100.0f, Rules.Random(95, 100) / 100.0f, Rules.Random(95, 100) / 100.0f);
							} else if (Cells[x, y].Wall == 40) { // Burnt Trees
								if (FloorImage.Contains(","))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(FloorImage.Split(',')[0], FloorImage.Split(',')[1], x, y, zPos - 0.1f + 500));
								else
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, FloorImage, x, y, zPos - 0.1f + 500)); // ground layer forest bedrock
								int tree = Rules.Random(1, 3);
								Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tile_forest_tree" + tree, x, y, zPos - 0.5f)); // tree
								Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, "tree_shadow", x, y - 0.75f, zPos - 0.45f)); // tree shadow
								// Only the tree sprite gets a fixed purple-grey tint. The ground
								// keeps its default colour.
								Cells[x, y].WallSkeleton.Bones[1].BoneObject.GetComponent<exSprite>().color = new Color(.6f, .5f, .7f);

							} else if (Cells[x, y].Wall == 5) { // Hill Backdrop
								// Hill backdrop: a sky tile at +5000, behind every other layer.
								// Toiseksi swaps to the red atlas and prefixes every tile name
								// with "red_".
								string Atlas = "DungeonAtlas2";
								string Suffix = string.Empty;
								if (Builders.Contains("Toiseksi")) {
									Atlas = "RedHillsAtlas";
									Suffix = "red_";
								}
								Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "sky_tile", x, y, zPos + 5000));
								if (x >= 0 && x <= Width-1 && y >= 0 && y <= Height-1) {
									// cardinal macrotiles
									bool I = true;
									bool J = true;
									bool K = true;
									bool M = true;
									if (x > 0)
										M = Cells[x - 1, y].Wall != 0;
									if (x < Width - 1)
										K = Cells[x + 1, y].Wall != 0;
									if (y > 0)
										J = Cells[x, y - 1].Wall != 0;
									if (y < Height - 1)
										I = Cells[x, y + 1].Wall != 0;
									// diagonals
									bool D = true;
									if (x > 0 && y < Height - 1)
										D = Cells[x - 1, y + 1].Wall != 0;
									bool E = true;
									if (x < Width - 1 && y < Height - 1)
										E = Cells[x + 1, y + 1].Wall != 0;
									bool P = true;
									if (x > 0 && y > 0)
										P = Cells[x - 1, y - 1].Wall != 0;
									bool O = true;
									if (x < Width - 1 && y > 0)
										O = Cells[x + 1, y - 1].Wall != 0;
									// second tier local-surroundings
									bool N = true;
									if (x > 0)
										N = Cells[x - 1, y].Wall != 0;
									bool L = true;
									if (x < Width - 1)
										L = Cells[x + 1, y].Wall != 0;
									bool Q = true;
									if (y > 0)
										Q = Cells[x, y - 1].Wall != 0;
									// corner diagonals
									bool R = true;
									if (y > 0 && x > 0)
										R = Cells[x - 1, y - 1].Wall != 0;
									bool S = true;
									if (y > 0 && x < Width - 1)
										S = Cells[x + 1, y - 1].Wall != 0;
									// first-tier macrotiles
									if (I && !J && !M && !K)
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "ubent_up", x, y, zPos + 2500));
									else if (!I && !J && !M && !K)
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "ubent_down", x, y, zPos + 2500, 0, -53));
									else if (!I && !J && M != false && !K)
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "ubent_left", x, y, zPos + 2500));
									else if (!I && !J && !M && K != false)
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "ubent_right", x, y, zPos + 2500));
									else if (!I) {
										// The y + 1 neighbour is open: open x + 1 gives
										// indent_left_down, open x - 1 gives indent_right_down,
										// and otherwise a plain side_down.
										if (!K)
											Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "indent_left_down", x, y, zPos + 2500, 0, -53));
										else if (!M)
											Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "indent_right_down", x, y, zPos + 2500, 0, -53));
										else
											Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "side_down", x, y, zPos + 2500, 0, -53));
									} else {
										// The y + 1 neighbour is solid. These ifs are independent,
										// so the E and D diagonals can each add a bone. For
										// example, open E with solid K adds corner_left_down,
										// shifted -38.
										if (!E) {
											if (K)
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "corner_left_down", x, y, zPos + 2500, 0, -38));
											else
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "side_left", x, y, zPos + 2500)); ;
										} if (!D) {
											if (M)
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "corner_right_down", x, y, zPos + 2500, 0, -38));
											else
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "side_right", x, y, zPos + 2500));
										} if (D && !M)
											Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "side_right", x, y, zPos + 2500));
										if (E && !K)
											Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "side_left", x, y, zPos + 2500));
									}
									// Second layer at +2400 handles an open J (y - 1). Both sides
									// solid gives side_up, and the indents cover one open side.
									if (M && K != false && !J)
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "side_up", x, y, zPos + 2400));
									else if (M && !K && !J && I != false)
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "indent_left_up", x, y, zPos + 2400));
									else if (!M) {
										if (K && !J) {
											if (I)
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "indent_right_up", x, y, zPos + 2400));
										}
									} if (M) {
										// Corner pieces at +2000 fill the case where a side and J
										// are both solid but the diagonal between them is open.
										if (J) {
											if (!R)
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "corner_right_up", x, y, zPos + 2000));
										}
									}
									if (K) {
										if (J) {
											if (!S)
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "corner_left_up", x, y, zPos + 2000));
										}
									}
								}
							}
						} else {
							// Open-ground cells. Only this exact FloorImage string sets the squish
							// footstep.
							if (FloorImage == "DungeonAtlas3,ground_1")
								Cells[x, y].FootstepSound = "squish";
							// zPos + 500 plus zOffset 500 puts the blank tile at zPos + 1000
							// inside PrepFloor.
							if (Cells[x, y].Floor == 120)
								Cells[x, y].WallSkeleton.AddBone(PrepFloor("BaseAtlas1", "Blank", x, y, zPos + 500, 0, 0, 500));
							else if (Cells[x, y].Floor == 1) {
								// Pool tiles depend on the BogMap builders. Several matches stack
								// several bones, and no match adds none.
								if (Builders.Contains("BogMap1"))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor("BogAtlas1", "pool_1x1", x, y, zPos + 500, 0, 0, 500));
								if (Builders.Contains("BogMap2"))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor("BogAtlas1", "pool_1x1.png_color2", x, y, zPos + 500, 0, 0, 500));
								if (Builders.Contains("BogMap3"))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor("BogAtlas1", "pool_1x1_color3", x, y, zPos + 500, 0, 0, 500));								
							} else if (Cells[x, y].Floor == 2) {
								if (Builders.Contains("BogMap1"))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor("BogAtlas1", "pool_2x2", x, y, zPos + 500, 32, 0, 500));
								if (Builders.Contains("BogMap2"))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor("BogAtlas1", "pool_2x2_color2", x, y, zPos + 500, 32, 0, 500));
								if (Builders.Contains("BogMap3"))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor("BogAtlas1", "pool_2x2_color3", x, y, zPos + 500, 32, 0, 500));								
							} else if (Cells[x, y].Floor == 3) {
								if (Builders.Contains("BogMap1"))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor("BogAtlas1", "pool_3x3", x, y, zPos + 500, 0, 0, 500));
								if (Builders.Contains("BogMap2"))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor("BogAtlas1", "pool_3x3_color2", x, y, zPos + 500, 0, 0, 500));
								if (Builders.Contains("BogMap3"))
									Cells[x, y].WallSkeleton.AddBone(PrepFloor("BogAtlas1", "pool_3x3_color3", x, y, zPos + 500, 0, 0, 500));
							} else if (Cells[x, y].Floor == -1) { // water!
								// Ignis is tested after Hakkipunki, so it wins the atlas and
								// prefix when both are present.
								Cells[x, y].FootstepSound = "splash";
								string Atlas = "DungeonAtlas3";
								string Suffix = string.Empty;
								if (Builders.Contains("Hakkipunki")) {
									Atlas = "BlueSwampAtlas";
									Suffix = "blue_";
								}
								if (Builders.Contains("Ignis")) {
									Atlas = "YellowSwampAtlas";
									Suffix = "yellow_";
								}
								// Neighbour flags laid out like a numeric keypad, 1 to 9 with 5 as
								// this cell. Index 0 is padding so the indices match those
								// numbers. Unlike the hill code, off-grid neighbours count as not
								// water.
								var H = new List<bool>();
								H.Add(false);// null placeholder
								H.Add(x > 0 && y > 0 && Cells[x - 1, y - 1].Floor == -1);// [1 nw]
								H.Add(y > 0 && Cells[x, y - 1].Floor == -1);// [2 n]
								H.Add(x < Width - 1 && y > 0 && Cells[x + 1, y - 1].Floor == -1);// [3 ne]
								H.Add(x > 0 && Cells[x - 1, y].Floor == -1);// [4 w]
								H.Add(true);// [5 self]
								H.Add(x < Width - 1 && Cells[x + 1, y].Floor == -1);// [6 e]
								H.Add(x > 0 && y < Height - 1 && Cells[x - 1, y + 1].Floor == -1);// [7 sw]
								H.Add(y < Height - 1 && Cells[x, y + 1].Floor == -1);// [8 s]
								H.Add(x < Width - 1 && y < Height - 1 && Cells[x + 1, y + 1].Floor == -1);// [9 se]
								// Example: water at x - 1, x + 1 and y - 1, none at y + 1, and
								// none at either y + 1 diagonal. That gives !H[8], H[2], H[4] and
								// H[6] with !H[7] and !H[9], which selects water_top.
								if (H[4] && H[6] && H[2] && H[8]) // all four
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_middle", x, y, zPos + 500));
								else if (!H[4] && !H[6] && !H[2] && !H[8]) // all nothing
									Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_surrounded", x, y, zPos + 500));// top bottom center
								else if (!H[8]) { // top bottom something, top tile
									// The y + 1 neighbour is dry, so an edge tile is needed. H[2]
									// (y - 1) chooses between the plain and the "_bottom"
									// families. The y + 1 diagonals H[7] and H[9] pick the
									// emptyleft and emptyright variants.
									if (H[2]) { // bottom down
										if (H[4] && H[6]) {
											if (!H[7] && !H[9])
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top", x, y, zPos + 500)); // top bottom center
											else if (!H[7] && H[9])
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_emptyright", x, y, zPos + 500));
											else if (H[7] && !H[9])
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_emptyleft", x, y, zPos + 500));
											else
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_emptysides", x, y, zPos + 500));
										} else if (!H[4] && H[6]) {
											// Left
											if (!H[9])
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_left", x, y, zPos + 500)); // top and left
											else
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_emptysides", x, y, zPos + 500));
										} else if (H[4] && !H[6]) {
											if (!H[7])
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_right", x, y, zPos + 500)); // top and right
											else
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_emptysides", x, y, zPos + 500));
										} else if (!H[4] && !H[6])
											Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_surrounded", x, y, zPos + 500)); // top bottom center
									} else { // bottom is empty
										if (H[4] && H[6]) {
											if (!H[7] && !H[9])
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_bottom", x, y, zPos + 500));// top and bottom
											else if (!H[7] && H[9])
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_emptyright", x, y, zPos + 500));
											else if (H[7] && !H[9])
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_emptyleft", x, y, zPos + 500));
											else
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_emptysides", x, y, zPos + 500));
										} else if (!H[4] && H[6]) {
											// Left
											if (!H[9])
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_left_bottom", x, y, zPos + 500)); // top and left with bottom
											else
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_emptysides", x, y, zPos + 500));
										} else if (H[4] && !H[6]) {
											// Right
											if (!H[7])
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_right_bottom", x, y, zPos + 500)); // top and right with bottom
											else
												Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_top_emptysides", x, y, zPos + 500));
										} else if (!H[4] && !H[6])
											Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_surrounded", x, y, zPos + 500)); // top bottom center
									}
								}
								else {
									// The y + 1 neighbour is water, so only the sides and y - 1
									// decide the tile. The final else covers the case where all
									// three are dry.
									if (H[4] && H[2] && H[6])
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_middle", x, y, zPos + 500));// left right center
									else if (!H[4] && H[2] && H[6]) // left empty
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_left", x, y, zPos + 500));// right center
									else if (H[4] && H[2] && !H[6]) // right empty
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_right", x, y, zPos + 500));// left center
									else if (H[4] && !H[2] && H[6]) // bottom empty
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_bottom", x, y, zPos + 500));// left right top
									else if (!H[4] && H[2] && !H[6]) // left and right empty
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_left_right", x, y, zPos + 500));// center
									else if (!H[4] && !H[2] && H[6]) // left and top empty
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_left_bottom", x, y, zPos + 500));// right
									else if (H[4] && !H[2] && !H[6]) // right and top empty
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_right_bottom", x, y, zPos + 500));// left
									else // all empty except for center
										Cells[x, y].WallSkeleton.AddBone(PrepFloor(Atlas, Suffix + "water_left_right_bottom", x, y, zPos + 500));
								}
							} else if (FloorImage.Contains(",")) {
								// Generic floor. The bone just added is the last one, and it gets
								// each channel from about 0.9 to 1 for subtle variation.
								Cells[x, y].WallSkeleton.AddBone(PrepFloor(FloorImage.Split(',')[0], FloorImage.Split(',')[1], x, y, zPos + 500));
								Cells[x, y].WallSkeleton.Bones[Cells[x, y].WallSkeleton.Bones.Count - 1].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(90, 100) / 100.0f, Rules.Random(90, 100) / 100.0f, Rules.Random(90, 100) / 100.0f);
							} else {
								Cells[x, y].WallSkeleton.AddBone(PrepFloor(ForestAtlasName, FloorImage, x, y, zPos + 500));
								Cells[x, y].WallSkeleton.Bones[Cells[x, y].WallSkeleton.Bones.Count - 1].BoneObject.GetComponent<exSprite>().color = new Color(Rules.Random(90, 100) / 100.0f, Rules.Random(90, 100) / 100.0f, Rules.Random(90, 100) / 100.0f);
							}
						}
						// Assumes the branches above added at least one bone for this cell's Wall
						// and Floor codes, since Bones[0] is read directly.
						Cells[x, y].WallSkeleton.Bones[0].BoneObject.name = "Tile_" + x + "," + y + BonusName;
						if (BonusName != string.Empty)
							Cells[x, y].WallSkeleton.Bones[1].BoneObject.name = BonusName;
						// Startup actors are added only after the cell's tiles exist.
						if (!string.IsNullOrEmpty(Cells[x, y].StartupObject))
							Cells[x, y].AddActor(Cells[x, y].StartupObject);
						// Every built cell starts hidden until CalculateVisibility reaches it.
						Cells[x, y].Visible = false;
					}
				}
			}
			AdventureController.Controller.LoadingStatus = "Loading...";
		}

		/// <summary>
		/// One root shared by every Map instance. Unity's overloaded null check also treats a
		/// destroyed object as null, so the root is recreated after it is destroyed.
		/// </summary>
		static GameObject _Tiles;
		static GameObject Tiles {
			get {
				if (_Tiles == null) {
					_Tiles = new GameObject("[Tiles]");
					_Tiles.transform.position = new Vector3(0, 0, 0);
				}
				return _Tiles;
			}
		}

		/// <summary>
		/// Creates a sprite keyed "Atlas,Tile", anchors it at its bottom centre and parents it
		/// under the shared root. Grid coordinates may be fractional; the offsets are raw world
		/// units added after scaling. With Width 20 and x = 0.5, the world x is -10 * 63 + 31.5 =
		/// -598.5.
		/// </summary>
		private GameObject PrepFloor(string Atlas, string Tile, float x, float y, float z, float xOffset = 0, float yOffset = 0, float zOffset = 0) {
			GameObject FloorBone = null;
				if (FloorBone == null) {
					FloorBone = SpriteManager.Instance.CreateReusableCollidableSprite(Atlas + "," + Tile, exPlane.Anchor.MidCenter);
					exSprite S = FloorBone.GetComponent<exSprite>();
					S.scale = new Vector2(1, 1);
					S.anchor = exPlane.Anchor.BotCenter;
					FloorBone.transform.parent = Tiles.transform;
					FloorBone.transform.position = new Vector3(-(float)(Width / 2.0f) * CellTileWidth + (x * CellTileWidth) + xOffset, -(float)(Height / 2.0f) * CellTileHeight + (y * CellTileHeight) + yOffset, z + zOffset);
				}
			return FloorBone;
		}

		/// <summary>
		/// Scans the square of side 2r + 1 around (px, py), clipped to the grid. Only hidden cells
		/// are tested, so once a cell is visible it stays visible and the explored area
		/// accumulates. With r = 2 at (0, 0), only the 9 cells with x and y in 0..2 are checked.
		/// </summary>
		public void CalculateVisibility(int px, int py, int r) {
			for (int x = px - r; x <= px + r; ++x)
				for (int y = py - r; y <= py + r; ++y)
					if (x >= 0 && y >= 0 && x < Width && y < Height)
						if (!Cells[x, y].Visible)
							Cells[x, y].Visible = CalculateLOS(px, py, x, y);
		}
		/// <summary>
		/// Bresenham walk from (x0, y0) to (x1, y1) that fails on the first occluding cell strictly
		/// between the endpoints, so an occluding target can still be seen. Coordinates are not
		/// bounds-checked. For (0,0) to (4,2), error starts at 2 and the cells tested are (1,0),
		/// (2,1) and (3,1).
		/// </summary>
		public bool CalculateLOS(int x0, int y0, int x1, int y1) {
			// A steep line swaps x and y, so the loop always steps along the longer axis and never
			// skips a cell.
			bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);
			if (steep) {
				int temp = x0;
				x0 = y0;
				y0 = temp;
				temp = x1;
				x1 = y1;
				y1 = temp;
			}
			int deltax = x1 - x0;
			int deltay = Math.Abs(y1 - y0);
			int error = Math.Abs(deltax) / 2;
			int ystep;
			int y = y0;
			if (y0 < y1)
				ystep = 1;
			else
				ystep = -1;
			Cell thisCell;
			// Walks downward when the start is the larger x. Because deltax is then negative,
			// Math.Abs keeps the error step positive.
			if (x0 > x1) { // starts bigger than finishes
				for (int x = x0; x >= x1; --x) {
					// Swaps back when indexing, since x and y were exchanged for steep lines.
					if (steep)
						thisCell = Cells[y, x];
					else
						thisCell = Cells[x, y];
					 if (x != x0 && x != x1 && thisCell.IsOccluding())
						return false;
					error = error - deltay;
					if (error < 0) {
						y = y + ystep;
						error = error + Math.Abs(deltax);
					}
				}
			} else { // finishes bigger (or equal) than starts
				for (int x = x0; x <= x1; ++x) {
					if (steep)
						thisCell = Cells[y, x];
					else
						thisCell = Cells[x, y];
					if (x != x0 && x != x1 && thisCell.IsOccluding())
						return false;
					error = error - deltay;
					if (error < 0) {
						y = y + ystep;
						error = error + Math.Abs(deltax);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Calls Destroy on every cell, so Init must have run. The shared static root is left in
		/// place.
		/// </summary>
		public void Destroy() {
			for (int x = 0; x < Width; ++x)
				for (int y = 0; y < Height; ++y)
					Cells[x, y].Destroy();
		}

	}
}
