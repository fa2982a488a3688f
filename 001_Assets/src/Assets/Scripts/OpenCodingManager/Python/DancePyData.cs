/*
 * Plain data holders: an RGB colour with a type label, and one jagged double array per axis X, Y
 * and Z.
 */
using UnityEngine;

namespace GameMain
{
    public class RGBColor
    {
        public int R;
        public int G;
        public int B;
        public string ColorType;
    }

    public class DanceMat
    {
        public double[][] MultiArrayInX;
        public double[][] MultiArrayInY;
        public double[][] MultiArrayInZ;
    }

}
