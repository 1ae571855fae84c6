/*
 * Builds a fixed tutorial layout on a 32 by 32 map: every cell gets floor 0 and wall value 2, then
 * six rooms and one eastward hallway are carved along rows 10 to 12. BuildRoom and BuildHallway
 * write through the static Return field, so they only work while Generate holds a map there.
 */
using System;
using QualeVel;
using QualeVel.MapMaker;
using UnityEngine;

namespace QualeVel.MapMaker
{
    public class Tutorial1Map : MapMakerBase
    {
        private static int zWidth = 32;
        private static int zHeight = 32;
        private static Map Return;

        public Tutorial1Map()
            : base()
        {
        }


        public static Map Generate(String Title)
        {
       

            Return = new Map();
            Return.Init(zWidth, zHeight);


            // Setup floor

            for (int x = 0; x < zWidth; x++)
            {
                for (int y = 0; y < zHeight; y++)
                {
                    Return.Cells[x, y].Floor = 0;
                    Return.Cells[x, y].Wall = 2;
                }
            }

            // A room fills columns xp to xp + Width - 1 and rows yp to yp + Height - 1, here
            // columns 1 to 3. Nothing is bounds-checked, so coordinates must fit the grid.
            BuildRoom(1, 10, 3, 3);
            BuildRoom(7, 10, 5, 3);
            BuildRoom(14, 10, 3, 3);
            BuildRoom(18, 10, 3, 3);
            BuildRoom(22, 10, 3, 3);
            BuildRoom(26, 10, 3, 3);

            // Row 11 from column 1 through column 31, the last column, linking every room and
            // opening at the east edge.
            BuildHallway(1, 11, 31, "E");



            Map r = Return;
            // Clearing the static field drops its reference once the map is handed back.
            Return = null;

            return r;
        }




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
