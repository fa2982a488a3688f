/*
 * Loads a formation trajectory from the mat file at Constants.MAT_PATH + matName. It reads the
 * arrays named x, y and z and turns each into a jagged double array.
 */
using csmatio.io;
using csmatio.types;

namespace Modules.Communication
{
    public partial class DanceGeneratedUtils
    {
        /// <summary>
        /// 读取 StreamingAssets/mat 下的编队轨迹文件
        /// </summary>
        public DanceMat getMatValue(string matName)
        {
            MatFileReader reader = new MatFileReader(Constants.MAT_PATH + matName);
            DanceMat danceMat = new DanceMat();
            danceMat.x = getMatArray(reader.GetMLArray("x"));
            danceMat.y = getMatArray(reader.GetMLArray("y"));
            danceMat.z = getMatArray(reader.GetMLArray("z"));
            return danceMat;
        }

        /// <summary>
        /// Any array that is not MLUInt8 is cast to MLSingle. Any other stored type throws
        /// InvalidCastException here.
        /// </summary>
        private static double[][] getMatArray(MLArray mlArray)
        {
            if (mlArray is MLUInt8)
            {
                return getArray((MLUInt8)mlArray);
            }
            return getArray((MLSingle)mlArray);
        }
    }
}
