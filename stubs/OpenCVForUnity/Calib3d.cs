// Stand-in for OpenCV for Unity's Calib3d.calibrationMatrixValues (OpenCVForUnity.Calib3dModule): computes the
// field of view, focal length, principal point and aspect ratio from a 3x3 camera matrix, as OpenCV documents.
using System;
using OpenCVForUnity.CoreModule;

namespace OpenCVForUnity.Calib3dModule
{
    public static class Calib3d
    {
        public static void calibrationMatrixValues(Mat cameraMatrix, Size imageSize, double apertureWidth, double apertureHeight,
            double[] fovx, double[] fovy, double[] focalLength, Point principalPoint, double[] aspectRatio)
        {
            if (cameraMatrix == null || cameraMatrix.rows() != 3 || cameraMatrix.cols() != 3 || cameraMatrix.Channels != 1)
                throw new ArgumentException("cameraMatrix must be a 3x3 single-channel matrix");
            double fx = cameraMatrix.GetValue(0), cx = cameraMatrix.GetValue(2);
            double fy = cameraMatrix.GetValue(4), cy = cameraMatrix.GetValue(5);
            double ratio = fy / fx;
            double mx = 1.0, my = ratio;
            if (apertureWidth != 0 && apertureHeight != 0)
            {
                mx = imageSize.width / apertureWidth;
                my = imageSize.height / apertureHeight;
            }
            const double toDeg = 180.0 / Math.PI;
            if (fovx != null && fovx.Length > 0) fovx[0] = (Math.Atan2(cx, fx) + Math.Atan2(imageSize.width - cx, fx)) * toDeg;
            if (fovy != null && fovy.Length > 0) fovy[0] = (Math.Atan2(cy, fy) + Math.Atan2(imageSize.height - cy, fy)) * toDeg;
            if (focalLength != null && focalLength.Length > 0) focalLength[0] = fx / mx;
            if (principalPoint != null) { principalPoint.x = cx / mx; principalPoint.y = cy / my; }
            if (aspectRatio != null && aspectRatio.Length > 0) aspectRatio[0] = ratio;
        }
    }
}
