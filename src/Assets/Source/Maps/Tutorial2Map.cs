/*
 * Builds a fixed 32 by 32 tutorial layout: all cells get floor 0 and wall value 2, five rooms are
 * carved along rows 10 to 12, and an eastward hallway joins them. The helpers write through the
 * static Return field, and Debug.Log markers g1 to g5 trace progress to the Unity console.
 */
using QualeVel;
using QualeVel.MapMaker;
using UnityEngine;

namespace QualeVel.MapMaker
{
    public class Tutorial2Map : MapMakerBase
    {
        private static int zWidth = 32;
        private static int zHeight = 32;
        private static Map Return;

        public Tutorial2Map()
            : base()
        {
        }


        public static Map Generate(DungeonLevelBlueprint Blueprint)
        {
            Debug.Log("g1");

            Return = new Map();
            Return.Init(zWidth, zHeight);

            Debug.Log("g2");
            // Setup floor

            for (int x = 0; x < zWidth; x++)
            {
                for (int y = 0; y < zHeight; y++)
                {
                    Return.Cells[x, y].Floor = 0;
                    Return.Cells[x, y].Wall = 2;
                }
            }
            Debug.Log("g3");
            BuildRoom(1, 10, 3, 3);
            // Four columns wide, covering columns 7 to 10.
            BuildRoom(7, 10, 4, 3);
            BuildRoom(14, 10, 3, 3);
            BuildRoom(18, 10, 3, 3);
            BuildRoom(22, 10, 3, 3);
            Debug.Log("g4");

            // Thirty cells along row 11 cover columns 1 to 30, so column 31, the map edge, stays
            // wall.
            BuildHallway(1, 11, 30, "E");
            Debug.Log("g5");


            Map r = Return;
            // The static field is cleared so it no longer refers to the returned map; the helpers
            // must not be called after this.
            Return = null;

            return r;
        }




        /// <summary>
        /// No bounds checks: xp + Width and yp + Height must not exceed 32.
        /// </summary>
        private static bool BuildRoom(int xp, int yp, int Width, int Height)
        {

            for (int x = xp; x < xp + Width; x++)
            { 
                for (int y = yp; y < yp + Height; y++)
                {
                    Return.Cells[x, y].Wall = 0;
                }
            }

            return true;           
        }


        private static bool BuildHallway(int x, int y, int Length, string Direction)
        {
            int cx = x;
            int cy = y;
            for (int i = 0; i < Length; i++)
            {
                Return.Cells[cx, cy].Wall = 0;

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
            

            return true;
        }
    }
}
