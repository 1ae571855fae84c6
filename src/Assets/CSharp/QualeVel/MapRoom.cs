    /*
     * Pairs two Vector2i grid points named as upper-right and lower-left corners.
     */
    namespace QualeVel
    {
        public class MapRoom
        {
            public Vector2i UpperRight;
            public Vector2i LowerLeft;
        }
    }
