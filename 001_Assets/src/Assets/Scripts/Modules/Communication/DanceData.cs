/*
 * Plain data holders: a light mode with integer r, g, b, and x, y, z trajectory arrays read from a
 * mat file.
 */
namespace Modules.Communication
{
    public class RGBColor
    {
        //灯光模式
        public string mode;
        public int r;
        public int g;
        public int b;
    }

    /// <summary>
    /// 编队舞步 .mat 文件中的轨迹，[飞机][帧]
    /// </summary>
    public class DanceMat
    {
        public double[][] x;
        public double[][] y;
        public double[][] z;
    }
}
