/*
 * Builds world-space waypoint arrays for drone motion: full circles and half circles around a
 * centre beside the drone, a half or quarter loop for flips, and a curved arc toward an offset
 * point. The circle methods rotate the vector from the centre to the drone step by step about an
 * axis. The elliptic path instead samples a three-point Bezier curve through GetBezierPoints and
 * CalculateCubicBezierPoint. GetFlipPath builds on HalfCirclePath, and every method reads the
 * Transform's current position and axes without moving it.
 */
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 贝塞尔曲线工具包
    /// </summary>
    public static class BezierUtility
    {
        /// <summary>
        /// 获取绕主体旋转路径点
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="direction">飞机相对的方向</param>
        /// <param name="axis">旋转轴</param>
        /// <param name="centerPoint"></param>
        /// <param name="radius">半径</param>
        /// <param name="angle">每次旋转的角度</param>
        /// <param name="clockWise">是否顺时针</param>
        /// <returns></returns>
        public static Vector3[] CirclePath(Transform drone, Vector3 direction, Vector3 axis, out Vector3 centerPoint, float radius, float angle = 5, bool clockWise = true)
        {
            // The centre sits radius times the length of direction away from the drone, so only a
            // unit direction places it exactly radius away.
            centerPoint = direction * radius + drone.position;
            Vector3 leg = drone.position - centerPoint;
            // 360 / angle is float division, then floored; the default 5 degrees gives 72 steps
            // and 73 points, while an angle of 7 gives 51 steps, so the last rotated point is at
            // 350 degrees before the jump back to the start.
            int precision = Mathf.FloorToInt(360 / angle);
            Vector3[] pathPoints = new Vector3[precision + 1];
            pathPoints[0] = drone.position;
            angle = clockWise ? angle : -angle;

            // Only indices 1 to precision-1 are rotated; index 0 and the final slot both hold the
            // drone position so the loop closes exactly, and a negative angle from clockWise false
            // reverses the turning sense.
            for (int i = 1; i <= precision - 1; i++)
            {
                Vector3 vect = Quaternion.AngleAxis(angle * i, axis) * leg;
                Vector3 pos = vect + centerPoint;
                pathPoints[i] = pos;
            }

            pathPoints[pathPoints.Length - 1] = pathPoints[0];

            return pathPoints;
        }

        /// <summary>
        /// 获取绕主体旋转路径点
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="axis">旋转轴</param>
        /// <param name="centerPoint"></param>
        /// <param name="radius">半径</param>
        /// <param name="angle">每次旋转的角度</param>
        /// <param name="clockWise">是否顺时针</param>
        /// <returns></returns>
        public static Vector3[] CirclePath(Transform drone, Vector3 axis, Vector3 centerPoint, float radius = 0.5f, float angle = 5, bool clockWise = true)
        {
            // Here the centre is given and the leg is rescaled to radius, so intermediate points
            // lie exactly radius from the centre while the first and last stay at the drone's real
            // position. A drone sitting on the centre gives a zero leg, so every intermediate
            // point falls on the centre.
            Vector3 leg = drone.position - centerPoint;
            leg = leg.normalized * radius;
            int precision = Mathf.FloorToInt(360 / angle);
            Vector3[] pathPoints = new Vector3[precision + 1];
            pathPoints[0] = drone.position;
            angle = clockWise ? angle : -angle;

            for (int i = 1; i <= precision - 1; i++)
            {
                Vector3 vect = Quaternion.AngleAxis(angle * i, axis) * leg;
                Vector3 pos = vect + centerPoint;
                pathPoints[i] = pos;
            }

            pathPoints[pathPoints.Length - 1] = pathPoints[0];

            return pathPoints;
        }

        /// <summary>
        /// 获取绕主体旋转半圆路径点
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="direction">方向</param>
        /// <param name="radius">半径</param>
        /// <param name="angle">每次旋转的角度</param>
        /// <param name="clockWise">是否顺时针</param>
        /// <param name="space">相对坐标轴空间</param>
        /// <returns></returns>
        public static Vector3[] HalfCirclePath(Transform drone, DroneProgramming.Direction direction, float radius, float angle = 5, bool clockWise = true
            , Space space = Space.World)
        {
            Vector3 centerPoint;
            Vector3 axis;
            // Each direction places the centre radius away along a drone axis. Space.Self picks a
            // rotation axis from the drone's own axes, at right angles to that offset. Space.World
            // uses fixed world axes, which line up with the drone's only when it is unrotated.
            switch (direction)
            {
                case DroneProgramming.Direction.Forward:
                    centerPoint = drone.forward * radius + drone.position;
                    axis = space == Space.World ? Vector3.right : drone.right;
                    break;
                case DroneProgramming.Direction.Back:
                    centerPoint = -drone.forward * radius + drone.position;
                    axis = space == Space.World ? Vector3.left : -drone.right;
                    break;
                case DroneProgramming.Direction.Left:
                    centerPoint = -drone.right * radius + drone.position;
                    axis = space == Space.World ? Vector3.forward : drone.forward;
                    break;
                case DroneProgramming.Direction.Right:
                    centerPoint = drone.right * radius + drone.position;
                    axis = space == Space.World ? Vector3.back : -drone.forward;
                    break;
                // An unrecognised direction leaves the centre at the world origin and the axis as
                // zero.
                default:
                    centerPoint = Vector3.zero;
                    axis = Vector3.zero;
                    break;
            }

            Vector3 leg = drone.position - centerPoint;
            // This is half the full step count plus one; with 5 degrees, 72 / 2 + 1 = 37 points
            // from 0 to 180 degrees, so the last point is opposite the drone across the centre, 2
            // × radius away.
            int precision = Mathf.FloorToInt(360 / angle) / 2 + 1;
            Vector3[] pathPoints = new Vector3[precision];
            pathPoints[0] = drone.position;
            angle = clockWise ? angle : -angle;

            for (int i = 1; i < precision; i++)
            {
                Vector3 vect = Quaternion.AngleAxis(angle * i, axis) * leg;
                Vector3 pos = vect + centerPoint;
                pathPoints[i] = pos;
            }

            return pathPoints;
        }

        public static Vector3[] GetFlipPath(Transform drone, DroneProgramming.Direction direction, float radius, int steps, out Vector3 endValue)
        {
            // endValue is a 360-degree Euler rotation about the flip axis, set even for zero steps
            // so the out value always has a value.
            endValue = Vector3.right * 360;
            if (steps == 0)
            {
                return new Vector3[] { drone.position };
            }

            // Uses the default 5-degree step in the drone's local axes, giving 37 points from 0 to
            // 180 degrees.
            Vector3[] halfCirclePoints = HalfCirclePath(drone, direction, radius, clockWise: true, space: Space.Self);

            // One step keeps only the first 37 / 2 = 18 points (0 to 85 degrees); any other
            // non-zero value reuses the half-circle array itself, so the copy below changes
            // nothing.
            Vector3[] pathPoints = steps == 1 ? new Vector3[halfCirclePoints.Length / 2] : halfCirclePoints;

            int length = pathPoints.Length;

            System.Array.Copy(halfCirclePoints, pathPoints, length);

            switch (direction)
            {
                case DroneProgramming.Direction.Forward:
                    endValue = Vector3.right * 360;
                    // For one step, the last of the 18 points is replaced by the point directly
                    // above the centre, radius along the flip direction and radius up; otherwise
                    // it stays the 180-degree point.
                    pathPoints[length - 1] = steps == 1 ? drone.forward * radius + drone.up * radius + drone.position : pathPoints[length - 1];
                    break;
                case DroneProgramming.Direction.Back:
                    endValue = Vector3.left * 360;
                    pathPoints[length - 1] = steps == 1 ? -drone.forward * radius + drone.up * radius + drone.position : pathPoints[length - 1];
                    break;
                case DroneProgramming.Direction.Left:
                    endValue = Vector3.forward * 360;
                    pathPoints[length - 1] = steps == 1 ? -drone.right * radius + drone.up * radius + drone.position : pathPoints[length - 1];
                    break;
                case DroneProgramming.Direction.Right:
                    endValue = Vector3.back * 360;
                    pathPoints[length - 1] = steps == 1 ? drone.right * radius + drone.up * radius + drone.position : pathPoints[length - 1];
                    break;
                default:
                    break;
            }

            return pathPoints;
        }

        /// <summary>
        /// 获取椭圆路径
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="offset">偏移量</param>
        /// <param name="clockWise"></param>
        /// <param name="duration">时长-返回参数</param>
        /// <returns></returns>
        public static Vector3[] GetEllipticPath(Transform drone, Vector3 offset, bool clockWise, out float duration)
        {
            // The input offset is read as x right, y forward and z up, by swapping y and z before
            // mapping onto the drone's local axes.
            Vector3 vec = new Vector3(offset.x, offset.z, offset.y);
            offset = drone.right * vec.x + drone.up * vec.y + drone.forward * vec.z;
            Vector3 E = drone.position + offset;
            // Only the end height is clamped, to 0.2–1.8 in world units; the radius below still
            // uses the unclamped offset.
            E.y = Mathf.Clamp(E.y, 0.2f, 1.8f);
            Vector3 controlPoint = (drone.position + E) / 2;
            float longRadius = offset.magnitude / 2;
            float shortRadius = longRadius;
            // Both radii are equal, so the extra term is zero and c is a circle's circumference;
            // duration = c / 2 / 0.5 equals c, e.g. an offset of length 2 gives radius 1 and a
            // duration of about 6.28.
            float c = 2 * Mathf.PI * shortRadius + 4 * (longRadius - shortRadius);
            duration = c / 2 / 0.5f;

            Vector3 A = drone.position;
            Vector3 B = E;
            Vector3 n = Vector3.Cross(offset, Vector3.up);
            Vector3 dir = offset;
            var angle = clockWise ? -90 : 90;
            // A zero cross product means the offset is vertical or zero, so the bulge direction is
            // the offset turned ±90 degrees about world forward. Otherwise the horizontal
            // start-to-end vector is turned ±90 degrees about world up, with clockWise choosing
            // -90.
            if (n == Vector3.zero)
            {
                dir = Quaternion.Euler(Vector3.forward * angle) * dir;
            }
            else
            {
                A.y = B.y = 0;
                dir = B - A;
                dir = Quaternion.Euler(Vector3.up * angle) * dir;
            }
            // The control point lies shortRadius to the side of the midpoint, but a quadratic
            // curve only reaches halfway to it, so the widest part of the path is shortRadius / 2
            // from the straight line.
            Vector3 middlePoint = controlPoint + dir.normalized * shortRadius;

            return GetBezierPoints(drone.position, middlePoint, E, 72);
        }

        /// <summary>
        /// 获取计算曲线上的点的计算公式
        /// </summary>
        /// <param name="t">曲线
        /// </param>
        /// <param name="p0">起点
        /// </param>
        /// <param name="p1">控制点
        /// </param>
        /// <param name="p2">结束点
        /// </param>
        /// <returns></returns>
        private static Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
        {
            //计算公式
            var u = 1 - t;
            var tt = t * t;
            // Evaluates the three-point quadratic form (1−t)²·p0 + 2(1−t)t·p1 + t²·p2, which
            // passes through p0 at t = 0 and p2 at t = 1.
            return u * u * p0 + 2 * u * t * p1 + tt * p2;
        }

        /// <summary>
        /// 贝塞尔曲线坐标点
        /// </summary>
        /// <param name="startPoint">开始点
        /// </param>
        /// <param name="controlPoint">控制点
        /// </param>
        /// <param name="endPoint">结束点
        /// </param>
        /// <param name="segmentNum">需要生成点的数量（数量越多，曲线越圆滑）
        /// </param>
        /// <returns></returns>
        private static Vector3[] GetBezierPoints(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint, int segmentNum)
        {
            var path = new Vector3[segmentNum];
            // Sampling starts at t = 1/segmentNum and ends at t = 1, so the start point itself is
            // not in the result and the last element equals endPoint exactly.
            for (int i = 1; i <= segmentNum; i++)
            {
                var t = i / (float)segmentNum;
                var pixel = CalculateCubicBezierPoint(t, startPoint, controlPoint, endPoint);

                path[i - 1] = pixel;
            }

            return path;
        }

    }
}
