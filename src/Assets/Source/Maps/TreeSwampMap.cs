/*
 * Generates a swamp map with rounded rooms and longer corridors, then breaks it up with random
 * floor holes and noise-driven clearings. Generate seeds a room at the centre of the static grid
 * iMap, and BuildRoom and BuildHallway recurse into each other to fill the level. A first pass
 * turns free cells into wall value 7 and carved cells into open ground, some of it with floor
 * value -1. A second pass samples Unity's Perlin noise over the whole grid and clears every cell
 * above a threshold, whatever the first pass set. The blueprint's Builders text picks the floor
 * image.
 */
using System;
using QualeVel;
using QualeVel.MapMaker;
using UnityEngine;

namespace QualeVel.MapMaker
{
    public class TreeSwampMap : MapMakerBase
    {
        /// <summary>
        /// Occupancy grid for the current Generate call: 0 free, 1 room, 2 hallway.
        /// </summary>
        private static int[,] iMap;
        private static int zWidth = 32;
        private static int zHeight = 32;

        public TreeSwampMap()
            : base()
        {
        }


        public static Map Generate(DungeonLevelBlueprint Level)
        {

            zWidth = Level.Width;
            zHeight = Level.Height;
            string Type = Level.Builders;


            Map Return = new Map();
            Return.Init(zWidth, zHeight);

            iMap = new int[zWidth, zHeight];

            for (int x = 0; x < zWidth; x++)
            {
                for (int y = 0; y < zHeight; y++)
                {
                    iMap[x, y] = 0;
                }
            }

            int CenterX = zWidth / 2;
            int CenterY = zHeight / 2;

            // Loops until the first room fits; failed tries leave iMap untouched, and the success
            // builds the rest of the layout recursively.
            do
            {
            } while (BuildRoom(CenterX, CenterY, Rules.GetRandomDirection()) == false);


            for (int xx = 0; xx < zWidth; xx++)
            {
                for (int yy = 0; yy < zHeight; yy++)
                {
                    // Reset walls
                    Return.Cells[xx, yy].Wall = 0;
                    
                    // Cells no room or hallway claimed become wall value 7.
                    if (iMap[xx, yy] == 0)
                    {
                        Return.Cells[xx, yy].Wall = 7;
                    }
                    else
                    {
                        Return.Cells[xx, yy].Wall = 0;

                        // About one carved cell in ten, a roll of 10 or less from Rules.Random(1,
                        // 100), also gets floor value -1.
                        if (Rules.Random(1, 100) <= 10)
                        {
                            Return.Cells[xx, yy].Floor = -1;
                        }
                        else
                        {
                            Return.Cells[xx, yy].Wall = 0;
                        }
                    }
                }
            }

            // Larger values pack more noise variation into the map; the x axis is stretched a
            // further 1.5 times below.
            float PerlinScale = 4.0f;

            // Open up noise patches.
            for (int x = 0; x < zWidth; x++)
            {
                for (int y = 0; y < zHeight; y++)
                {
                    // Both sample offsets use x, so rows are not shifted by y. Sin and cos of
                    // whole numbers change by up to about 0.96 between neighbouring columns, so
                    // the noise is smooth down each column but jumps from column to column. For x
                    // 0 and y 16 on a 32 by 32 map, xValue is 0 and yValue is 2 + 1 = 3.
                    float xValue = (x / ((float)zWidth)) * PerlinScale * 1.5f + 
                        Mathf.Sin(x);

                    float yValue = (y / ((float)zHeight)) * PerlinScale +
                        Mathf.Cos(x);

                    // Mathf.PerlinNoise takes no random seed, so a given map size always yields
                    // the same clearings.
                    float v = Mathf.PerlinNoise(xValue, yValue);


                    // Cells above 0.65 are opened with no wall and floor value -1, including walls
                    // around rooms and the outer border ring, so this pass can connect areas the
                    // room builder kept apart.
                    if (v > 0.65)
                    {
                        Return.Cells[x, y].Wall = 0;
                        Return.Cells[x, y].Floor = -1;
                    }
                }
            }


            Return.FloorImage = "DungeonAtlas3,ground_1";

            // Later checks win, so Builders naming both gets the Ignis image.
            if (Type.Contains("Hakkipunki"))
            {
                Return.FloorImage = "BlueSwampAtlas,blue_ground_1";
            }

            if (Type.Contains("Ignis"))
            {
                Return.FloorImage = "YellowSwampAtlas,yellow_ground_1";
            }
            
            return Return;
        }




        /// <summary>
        /// Places a room with one edge on (x, y) pointing away in Direction, and writes nothing
        /// when it fails. Rooms here are small, from Rules.Random(3, 4) per side, and their corners
        /// may be left free.
        /// </summary>
        private static bool BuildRoom(int x, int y, string Direction)
        {
            int Width = Rules.Random(3, 4);
            int Height = Rules.Random(3, 4);

            int x1;
            int y1;
            int x2;
            int y2;

            // North
            if (Direction.Contains("N"))
            {
                y1 = y - Height;
                y2 = y;
            }
            // South
            else if (Direction.Contains("S"))
            {
                y1 = y;
                y2 = y + Height;
            }
            // Either!
            else
            {
                // Centred case: integer Height / 2 means Height 3 spans y - 1 to y + 1 and Height
                // 4 spans y - 2 to y + 2.
                y1 = (int)(y - Math.Floor((double)(Height / 2)));
                y2 = (int)(y + Math.Ceiling((double)(Height / 2)));
            }


            // West
            if (Direction.Contains("W"))
            {
                x1 = x - Width;
                x2 = x;
            }
            // East
            else if (Direction.Contains("E"))
            {
                x1 = x;
                x2 = x + Width;
            }
            // Either!
            else
            {
                x1 = (int)(x - Math.Floor((double)(Width / 2)));
                x2 = (int)(x + Math.Ceiling((double)(Width / 2)));
            }

            // Keeping the room one cell inside the grid lets hallway starts at x1 - 1 and y2 + 1
            // stay in range.
            if (x1 < 1)
            {
                return false;
            }

            if (y1 < 1)
            {
                return false;
            }

            if (x2 > zWidth - 2)
            {
                return false;
            }

            if (y2 > zHeight - 2)
            {
                return false;
            }


            // Check If Free
            for (int xx = x1; xx <= x2; xx++)
            {
                for (int yy = y1; yy <= y2; yy++)
                {
                    if (iMap[xx, yy] != 0)
                    {
                        return false;
                    }
                }
            }


            // Set as occupied.
            for (int xx = x1; xx <= x2; xx++)
            {
                for (int yy = y1; yy <= y2; yy++)
                {

                    // Each corner is skipped on a 50 percent roll and stays 0, so rooms often lose
                    // corners and look rounded. The free check has already passed, so a skipped
                    // corner can later be claimed by another hallway or room.
                    if (xx == x1 && yy == y1 && Rules.Random(1, 100) <= 50)
                    {
                        continue;
                    }

                    if (xx == x1 && yy == y2 && Rules.Random(1, 100) <= 50)
                    {
                        continue;
                    }

                    if (xx == x2 && yy == y1 && Rules.Random(1, 100) <= 50)
                    {
                        continue;
                    }

                    if (xx == x2 && yy == y2 && Rules.Random(1, 100) <= 50)
                    {
                        continue;
                    }

                    iMap[xx, yy] = 1;
                }
            }

            // Build hallways off of it.
            for (int x_exits = 0; x_exits < Rules.Random(6, 8); x_exits++)
            {
                // Exit sides cycle north, south, west, east, and the Rules.Random(6, 8) bound is
                // redrawn on every pass.
                int d = x_exits % 4 + 1;

                // North

                if (d == 1)
                {
                    for (int iExitTry = 0; iExitTry < 10; iExitTry++)
                    {
                        if (BuildHallway(Rules.Random(x1, x2), y1 - 1, "N") == true)
                        {
                            break;
                        }
                    }
                }

                // South

                if (d == 2)
                {
                    for (int iExitTry = 0; iExitTry < 10; iExitTry++)
                    {
                        if (BuildHallway(Rules.Random(x1, x2), y2 + 1, "S") == true)
                        {
                            break;
                        }
                    }
                }

                // West
                if (d == 3)
                {
                    for (int iExitTry = 0; iExitTry < 10; iExitTry++)
                    {
                        if (BuildHallway(x1 - 1, Rules.Random(y1, y2), "W") == true)
                        {
                            break;
                        }
                    }
                }


                // East
                if (d == 4)
                {
                    for (int iExitTry = 0; iExitTry < 10; iExitTry++)
                    {
                        if (BuildHallway(x2 + 1, Rules.Random(y1, y2), "E") == true)
                        {
                            break;
                        }
                    }
                }
            }



            return true;
        }


        /// <summary>
        /// Digs a hallway from (x, y) and keeps it only if a room can be anchored just past its
        /// end; otherwise its cells are reset to 0 and false is returned.
        /// </summary>
        private static bool BuildHallway(int x, int y, string Direction)
        {
            if (x < 1)
            {
                return false;
            }

            if (y < 1)
            {
                return false;
            }

            if (x > zWidth - 2)
            {
                return false;
            }

            if (y > zHeight - 2)
            {
                return false;
            }

            // Longer than in the other swamp generators: Rules.Random(2, 6) cells.
            int Length = Rules.Random(2, 6);

            int tx = 0, ty = 0;


            // No neighbour check is made here, so a hallway may run right beside another room or
            // corridor; only its own cells must be free.
            if (Direction == "N")
            {
                tx = x;
                ty = y - Length;
            }


            if (Direction == "S")
            {
                tx = x;
                ty = y + Length;
            }


            if (Direction == "E")
            {
                tx = x + Length;
                ty = y;
            }


            if (Direction == "W")
            {
                tx = x - Length;
                ty = y;
            }


            // The end cell tx, ty must lie in the interior, which also keeps every hallway cell in
            // range because the start passed the same test.
            if (tx < 1)
            {
                return false;
            }

            if (ty < 1)
            {
                return false;
            }

            if (tx > zWidth - 2)
            {
                return false;
            }

            if (ty > zHeight - 2)
            {
                return false;
            }
            

            // Check If Free
            int cx = x;
            int cy = y;
            for (int i = 0; i < Length; i++)
            {
                if (iMap[cx, cy] != 0)
                {
                    return false;
                }
                else
                {

                    if (Direction == "N")
                    {
                        cy -= 1;
                    }


                    if (Direction == "S")
                    {
                        cy += 1;
                    }


                    if (Direction == "E")
                    {
                        cx += 1;
                    }


                    if (Direction == "W")
                    {
                        cx -= 1;
                    }
                }
            }
            
            // Once marked, cx and cy are left one step past the hallway, exactly at tx, ty.
            cx = x;
            cy = y;
            for (int i = 0; i < Length; i++)
            {
                iMap[cx, cy] = 2;


                if (Direction == "N")
                {
                    cy -= 1;
                }


                if (Direction == "S")
                {
                    cy += 1;
                }


                if (Direction == "E")
                {
                    cx += 1;
                }


                if (Direction == "W")
                {
                    cx -= 1;
                }
            }


            int Chance = Rules.Random(1, 4);

            int iTryCount = 0;

            bool bSuccess = false;

            // Up to six room attempts at (cx, cy) with the same Direction; BuildRoom is evaluated
            // before the count test.
            while ((bSuccess = BuildRoom(cx, cy, Direction)) == false && iTryCount < 5)
            {
                iTryCount += 1;
            }

            // The hallway cells were confirmed free before marking, so setting them back to 0
            // restores iMap.
            if (!bSuccess)
            {
                // First undo dead hallway
                cx = x;
                cy = y;
                for (int i = 0; i < Length; i++)
                {
                    iMap[cx, cy] = 0;

                    if (Direction == "N")
                    {
                        cy -= 1;
                    }


                    if (Direction == "S")
                    {
                        cy += 1;
                    }


                    if (Direction == "E")
                    {
                        cx += 1;
                    }


                    if (Direction == "W")
                    {
                        cx -= 1;
                    }
                }

                return false;
            }


            return true;
        }
    }
}
