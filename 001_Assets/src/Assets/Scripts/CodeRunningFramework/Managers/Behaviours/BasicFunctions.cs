/*
 * Drives a drone Transform and its light EmissionComponent through DOTween animations for a
 * drone-programming runtime. Each movement extension computes a speed-based duration, returns it
 * through an out parameter where it has one, and starts a linear tween that invokes the optional
 * callback on completion. Circle, half-circle and Bezier helpers build point arrays that DOPath
 * follows. Light effects are built as DOTween sequences and stored in a static dictionary keyed by
 * the emission Transform's hash code, so later calls can retime, pause or kill that same sequence
 * until Clear empties it.
 */
using DG.Tweening;
using GameMain;
using UnityEngine;

namespace DroneProgramming
{
    public static class BasicFunctions
    {
        /// <summary>
        /// Holds at most one light sequence per emission Transform hash code;
        /// UpdateDroneEmissionEffect writes it, and the retime, pause and kill helpers read it.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, Sequence> LightDict = new System.Collections.Generic.Dictionary<int, Sequence>();
        
        /// <summary>
        /// 无人机移动指向方向
        /// </summary>
        private static Vector3 GetPoint(Transform drone, Direction direction, Space space = Space.World)
        {
            // Forward is the fallback, so a direction with no case below still yields a usable
            // vector.
            Vector3 point = space == Space.World ? Vector3.forward : drone.forward;
            switch (direction)
            {
                case Direction.Up :
                    point = space == Space.World ? Vector3.up : drone.up;
                    break;
                case Direction.Down :
                    point = space == Space.World ? Vector3.down : -drone.up;
                    break;
                case Direction.Forward :
                    point = space == Space.World ? Vector3.forward : drone.forward;
                    break;
                case Direction.Back :
                    point = space == Space.World ? Vector3.back : -drone.forward;
                    break;
                case Direction.Left :
                    point = space == Space.World ? Vector3.left : -drone.right;
                    break;
                case Direction.Right:
                    point = space == Space.World ? Vector3.right : drone.right;
                    break;
                default:
                    break;
            }
            return point;
        }
        
        /// <summary>
        /// 无人机向上飞行
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="height"></param>
        /// <param name="speed"></param>
        /// <param name="OnCompleteCallback"></param>
        public static void LaunchHeight(this Transform drone, out float duration, float height = 1 , float speed = 1f, System.Action OnCompleteCallback = null)
        {
            // Duration comes from the height value itself, not from the distance between the
            // current Y and the target: height 2 at speed 0.5 gives 4 s.
            duration = height / speed;
            // DOMoveY tweens the world Y coordinate to the value height, leaving X and Z
            // unchanged.
            drone.DOMoveY(height, duration).SetEase(Ease.Linear).OnComplete(()=> OnCompleteCallback?.Invoke());
        }
        
        /// <summary>
        /// 无人机落地
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="speed"></param>
        /// <param name="OnCompleteCallback"></param>
        public static void Land(this Transform drone, Vector3 endValue, out float duration, float speed = 1f, System.Action OnCompleteCallback = null)
        {
            var distance = Vector3.Distance(endValue, drone.position);
            // Example: a target 3 units away at speed 1.5 gives a 2 s descent.
            duration = distance / speed;
            var rotateDuration = duration;
            drone.DOMove(endValue, duration)
                .OnPlay(() => {
                    drone.DORotate(Vector3.zero, rotateDuration)
                        .SetEase(Ease.Linear);
                })
                .SetEase(Ease.Linear)
                .OnComplete(()=> OnCompleteCallback?.Invoke());
        }
        
        /// <summary>
        /// 悬停
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="duration"></param>
        /// <param name="OnCompleteCallback"></param>
        public static void Hovering(this Transform drone, float duration = 3f, System.Action OnCompleteCallback = null)
        {
            // Tweening to the current position holds the drone in place, and its only effect is to
            // delay the callback by duration.
            var position = drone.position;
            drone.DOMove(position, duration)
                .SetEase(Ease.Linear)
                .OnComplete(()=> OnCompleteCallback?.Invoke());
        }
        
        /// <summary>
        /// 环绕点位飞行
        /// </summary>
        public static void RotateAroundPoint(this Transform drone, out float duration, float radius = 0.5f, float speed = 1f, bool clockWise = true, Space space = Space.World, System.Action OnCompleteCallback = null)
        {
            Vector3 centerPoint;
            // In Space.World the circle is flown around world up; otherwise it is flown around the
            // drone's own up axis.
            var axis = space == Space.World ? Vector3.up : drone.up;
            // The centre is placed radius units ahead of the drone along its forward vector, so
            // the drone starts on the circle's rim.
            var path = CirclePath(drone, drone.forward, axis, out centerPoint, radius, clockWise: clockWise, space: space);
            // Duration uses the full circumference: radius 0.5 at speed 1 gives about 3.14 s.
            var distance = radius * 2 * Mathf.PI;
            duration = distance / speed;
            drone.DOPath(path, duration, PathType.Linear, PathMode.Full3D)
                .OnUpdate(() =>
                {
                    // Turning to face the centre on every update keeps the nose pointed inward for
                    // the whole loop.
                    drone.LookAt(centerPoint);
                }).SetEase(Ease.Linear)
                .OnComplete(()=> OnCompleteCallback?.Invoke());
        }
        
        /// <summary>
        /// 无人机原地旋转
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="duration"></param>
        /// <param name="loops"></param>
        /// <param name="clockWise"></param>
        /// <param name="space"></param>
        public static void RotateSelf(this Transform drone, out float duration, int loops = 1, bool clockWise = true, Space space = Space.World, System.Action OnCompleteCallback = null)
        {
            // Sign selects the turn direction: two clockwise loops give +720 degrees about Y.
            float angles = clockWise? loops * 360 : loops * -360;
            // Each loop takes 360 × 0.0083 ≈ 2.99 s, independent of any speed value.
            duration = loops * 0.0083f * 360; //1度C# 运行需 0.0083s
            var endValue = Vector3.up * angles;
            // The Add modes add the angle to the current rotation instead of targeting an absolute
            // one, so a full 360 still produces a visible spin.
            drone.DORotate(endValue, duration, space == Space.World ? RotateMode.WorldAxisAdd : RotateMode.LocalAxisAdd)
                .SetEase(Ease.Linear)
                .OnComplete(()=> OnCompleteCallback?.Invoke());
        }
        
        /// <summary>
        /// 无人机飞指向距离
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="direction"></param>
        /// <param name="duration"></param>
        /// <param name="distance"></param>
        /// <param name="speed"></param>
        /// <param name="speedPercent"></param>
        public static void MoveByDirection(this Transform drone, Direction direction, out float duration, float distance = 0.5f, float speed = 1f, float speedPercent = 100f, Space space = Space.World, System.Action OnCompleteCallback = null )
        {
            // Speed is scaled by the percentage: speed 2 at 50 percent gives 1 unit per second.
            var _speed = speed * speedPercent/100;
            var point = GetPoint(drone, direction, space);
            // Normalizing makes the step length equal distance whether the direction came from a
            // world constant or a Transform axis.
            var offsetPos = distance * point.normalized;
            var endValue = (drone.position + offsetPos);
            // Example: distance 0.5 at an effective speed of 1 gives 0.5 s.
            duration = distance / _speed;
            drone.DOMove(endValue, duration)
                .SetEase(Ease.Linear)
                .OnComplete(()=> OnCompleteCallback?.Invoke());
        }
        
        /// <summary>
        /// 无人机原地旋转
        /// </summary>
        public static void RotateDegrees(this Transform drone, out float duration, float angles = 90, bool clockWise = true, Space space = Space.World, System.Action OnCompleteCallback = null)
        {
            // At 0.0083 s per degree, the default 90 degrees takes about 0.75 s.
            duration = angles * 0.0083f; //1度C# 运行需 0.0083s
            float angle = clockWise ? angles : -angles;
            var endValue = Vector3.up * angle;
            drone.DORotate(endValue, duration, space == Space.World ? RotateMode.WorldAxisAdd : RotateMode.LocalAxisAdd)
                .SetEase(Ease.Linear)
                .OnComplete(()=> OnCompleteCallback?.Invoke());
        }
        
        /// <summary>
        /// 飞行翻滚
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="radius"></param>
        /// <param name="duration"></param>
        /// <param name="clockWise"></param>
        /// <param name="space"></param>
        public static void Flip(this Transform drone, Direction direction, float radius = 0.5f, float duration = 1f, bool clockWise = true, Space space = Space.World, System.Action OnCompleteCallback = null)
        {
            //180° 圆心
            var vectors = HalfCirclePath(drone, direction, radius, clockWise: clockWise, space: space);
            // Only the four horizontal directions set a spin; any other direction leaves a zero
            // rotation vector.
            var endValue = Vector3.zero;
            switch (direction)
            {
                case Direction.Forward :
                    // Multiplying an axis by 360 builds an Euler-angle target that asks for a full
                    // turn about that axis; Forward spins about the drone's right axis.
                    endValue = drone.right*360;
                    break;
                case Direction.Back :
                    endValue = -drone.right*360;
                    break;
                case Direction.Left :
                    endValue = drone.forward*360;
                    break;
                case Direction.Right:
                    endValue = -drone.forward*360;
                    break;
                default:
                    break;
            }
            // The half-circle path and the spin share one duration, so the drone completes a full
            // rotation while travelling over the arc.
            drone.DOPath(vectors, duration, PathType.Linear, PathMode.Full3D)
                .SetEase(Ease.Linear)
                .OnPlay(() => {
                    // In world space FastBeyond360 lets the target exceed 360 degrees; otherwise
                    // the vector is added in local axes.
                    drone.DORotate(endValue, duration, space == Space.World ? RotateMode.FastBeyond360 : RotateMode.LocalAxisAdd)
                        .SetEase(Ease.Linear);
                })
                .OnComplete(()=> OnCompleteCallback?.Invoke());
        }
        
        /// <summary>
        /// 指令:上下颠簸飞行 （执行到此时，其他自定义的方法应暂停运行）
        /// </summary>
        /// <param name="drone"></param>
        public static void BouncingFlight(this Transform drone, out float duration, float height = 0.5f, int loops = 3, float speed = 2f, Space space = Space.World, System.Action OnCompleteCallback = null)
        {
            // Each bounce is fixed at 0.5 s, so three loops take 1.5 s regardless of the speed
            // argument.
            var gameTime = 0.5f;
            duration = loops * gameTime;
            var targetPos = space == Space.World ? Vector3.up * height : drone.up * height;
            targetPos += drone.position;
            // The path starts and ends at the same point, so each loop returns to the start
            // position and the repeats stay in place.
            var paths = new Vector3[]
            {
                drone.position,
                targetPos,
                drone.position
            };
            drone.DOPath(paths, gameTime, PathType.Linear, PathMode.Full3D)
                .SetEase(Ease.Linear)
                .SetLoops(loops)
                .OnComplete(()=> OnCompleteCallback?.Invoke());
        }
        
        /// <summary>
        /// 无人机飞抵 X,Y,Z 点位
        /// </summary>
        public static void MoveToPoint(this Transform drone, Vector3 offSet,out float duration,  float speed = 1f, float speedPercent = 100f, System.Action OnCompleteCallback = null)
        {
            var _speed = speed * speedPercent/100;
            // Swapping y and z makes the caller's z the height and y the forward distance.
            var point = new Vector3(offSet.x, offSet.z, offSet.y);
            // Duration is based on the straight-line offset: an offset of (3, 4, 0) has length 5,
            // giving 5 s at effective speed 1.
            var distance = point.magnitude;
            duration = distance / _speed;
            // The offset is expressed in the drone's own axes, so the target depends on its
            // current heading.
            var offsetPos = drone.position + drone.right * point.x + drone.up * point.y + drone.forward * point.z;
            drone.DOMove(offsetPos, duration).SetEase(Ease.Linear).OnComplete(()=> OnCompleteCallback?.Invoke());
        }
        
        /// <summary>
        /// 无人机飞抵 X,Y,Z 点位
        /// </summary>
        public static void MoveByEllipticCurve(this Transform drone, Vector3 offSet, out float duration, float speed = 1f, float speedPercent = 100f, bool clockWise = true, System.Action OnCompleteCallback = null)
        {
            // The same y/z swap as MoveToPoint is applied before converting the offset into the
            // drone's local axes.
            var point = new Vector3(offSet.x, offSet.z, offSet.y);
            offSet = drone.right * point.x + drone.up * point.y + drone.forward * point.z;
            var _speed = speed * speedPercent/100;
            var endValue = drone.position + offSet;
            // p1 is the midpoint of the straight chord from start to end.
            var p1 = (drone.position + endValue) / 2;
            var d = offSet.magnitude / 2;
            var r = d / 2;
            var bottomRadius = 2 * Mathf.PI * r;
            var bottomSides = 4 * (d - r);
            // The path length is estimated from d and r, not measured: for a chord of 4, d = 2, r
            // = 1 and the length is 2π + 4 ≈ 10.28.
            var distance = bottomRadius + bottomSides;
            // Halving that estimate and dividing by speed gives about 5.14 s at speed 1 for the
            // chord of 4.
            duration = distance/2 / _speed;
            // Flipping the sign of d moves the control point to the other side of the chord, which
            // reverses the bend.
            d = clockWise ? d : -d;
            // The control point sits d units from the midpoint, perpendicular to the offset in the
            // horizontal plane.
            var controlPos = p1 + GetVerticalVector(offSet)* d;// 贝塞尔曲线 控制点
            // Seventy-two samples start after t = 0, so DOPath begins from the drone's current
            // position and ends exactly on endValue.
            var path = GetBezierPoints(drone.position, controlPos, endValue, 72); //分段贝塞尔曲线插值
            drone.DOPath(path, duration, PathType.Linear, PathMode.Full3D).SetEase(Ease.Linear).OnComplete(()=> OnCompleteCallback?.Invoke());
        }
        
        /// <summary>
        /// Returns a horizontal unit vector perpendicular to the input's XZ part.
        /// </summary>
        private static Vector3 GetVerticalVector(Vector3 vector)
        {
            // The dot product with (x, ?, z) is -z + z = 0; for (1, 0, 1) the result is (-1, 0,
            // 1)/√2.
            if (vector.x != 0) return new Vector3(-vector.z / vector.x, 0, 1).normalized;
            // When x is 0 the XZ part lies along Z, and right is perpendicular to it.
            return Vector3.right;
        }
        
        /// <summary>
        /// 将当前 UI 特效存入一个 键值对字典中（为刷新 灯颜色效果做铺垫）
        /// </summary>
        private static void UpdateLightDict(int hashCode, Sequence sequence = null)
        {
            // Overwriting an existing key keeps a single entry per Transform, so a new sequence
            // replaces the old one.
            if (LightDict.ContainsKey(hashCode)) LightDict[hashCode] = sequence;
            else LightDict.Add(hashCode, sequence);
        }
        
        /// <summary>
        /// 清理数据
        /// </summary>
        public static void Clear()
        {
            // Forgets every stored sequence without killing it; any tween still running keeps
            // playing but can no longer be reached through these helpers.
            LightDict.Clear();
        }
        
        /// <summary>
        /// 刷新当前动画
        /// </summary>
        public static void RefreshLightTweenTimeScale(this EmissionComponent emission, float tweenTimeScale)
        {
            var key = emission.transform.GetHashCode();
            // A duration of 0 applies the new time scale at once; Transforms without an entry are
            // ignored.
            if (LightDict.TryGetValue(key, out var value)) value.DOTimeScale(tweenTimeScale, 0);
        }
        
        /// <summary>
        /// 暂停无人机效果
        /// </summary>
        public static void TogglePauseEmissionSequence(this EmissionComponent emission)
        {
            var key = emission.transform.GetHashCode();
            // Both guards make the call a no-op for a Transform that never started an effect or
            // has a null entry.
            if (!LightDict.ContainsKey(key)) return;
            var value = LightDict[key];
            if (value == null) return;
            value.TogglePause();
        }
        
        /// <summary>
        /// 结束当前常驻灯颜色效果
        /// </summary>
        public static void KillEmissionSequence(this EmissionComponent emission)
        {
            var key = emission.transform.GetHashCode();
            // Kill(false) stops the sequence without jumping to its end, so its OnComplete
            // callback does not fire; the dictionary entry stays in place.
            if (LightDict.TryGetValue(key, out var value))  value.Kill(false);
            // The light is forced off even when no sequence was stored.
            emission.ShowOrHideEmission(false, Color.black);
        }
            
        /// <summary>
        /// 飞机颜色特效（常驻）
        /// </summary>
        /// <param name="emission"></param>
        /// <param name="endValue"></param>
        /// <param name="duration"></param>
        /// <param name="lightEffectMode"></param>
        public static void UpdateDroneEmissionEffect(this EmissionComponent emission, Color endValue, float duration, LightEffectMode lightEffectMode, System.Action OnCompleteCallback = null)
        {
            // Killing first ensures only one light sequence per Transform is animating at a time.
            KillEmissionSequence(emission);
            var hashCode = emission.transform.GetHashCode();
            //累加叠加动画
            var seq = DOTween.Sequence();
            switch (lightEffectMode)
            {
                //闪烁
                case LightEffectMode.Bln:
                    // Bln uses 2 steps per flash with a 1 s step cap: duration 4 gives a 1 s step
                    // and 2 loops.
                    var fadeOutCount = GetLightInterval(duration, 2, 1, out var loopsNum);
                    seq.Append(emission.EmissionTween(endValue, fadeOutCount));
                    seq.Append(emission.EmissionTween(Color.black, fadeOutCount));
                    // On completion the light is switched off before the caller is notified.
                    seq.SetLoops(loopsNum).Play().OnComplete(()=> {
                        emission.ShowOrHideEmission(false, Color.black); 
                        OnCompleteCallback?.Invoke();
                    });
                    break;
                //关灯
                case LightEffectMode.LightOff:
                    seq.Append(emission.EmissionTween(Color.black, duration));
                    seq.Play().OnComplete(()=> {
                        emission.ShowOrHideEmission(false, Color.black); 
                        OnCompleteCallback?.Invoke();
                    });
                    break;
                //开灯
                case LightEffectMode.LightOn:
                    seq.Append(emission.EmissionTween(endValue, duration));
                    seq.Play().OnComplete(()=> {
                        // Only LightOn leaves the emission showing, at endValue, when it finishes.
                        emission.ShowOrHideEmission(true, endValue); 
                        OnCompleteCallback?.Invoke();
                    });
                    break;
                //缤纷
                case LightEffectMode.Colorful:
                    // Seven colour steps with a 0.5 s cap: duration 2 gives a step of 2/7 ≈ 0.29 s
                    // and 0 as the loop value.
                    fadeOutCount = GetLightInterval(duration, 7, 0.5f, out loopsNum);
                    var orange = new Color(1, 0.58f, 0,1);
                    seq.Append(emission.EmissionTween(Color.red, fadeOutCount));
                    seq.Append(emission.EmissionTween(orange, fadeOutCount));
                    seq.Append(emission.EmissionTween(Color.yellow, fadeOutCount));
                    seq.Append(emission.EmissionTween(Color.green, fadeOutCount));
                    seq.Append(emission.EmissionTween(Color.cyan, fadeOutCount));
                    seq.Append(emission.EmissionTween(Color.blue, fadeOutCount));
                    seq.Append(emission.EmissionTween(Color.magenta, fadeOutCount));
                    seq.SetLoops(loopsNum).Play().OnComplete(()=> {
                        emission.ShowOrHideEmission(false, Color.black); 
                        OnCompleteCallback?.Invoke();
                    });
                    break;
                //闪烁(高)
                case LightEffectMode.Flicker:
                    // Flicker uses a 0.2 s step: duration 1 gives floor(1 / 0.4) = 2 loops, or 0.8
                    // s of flashing.
                    fadeOutCount = GetLightInterval(duration, 2, 0.2f, out loopsNum);
                    seq.Append(emission.EmissionTween(endValue, fadeOutCount));
                    seq.Append(emission.EmissionTween(Color.black, fadeOutCount));
                    seq.SetLoops(loopsNum).Play().OnComplete(()=> {
                        emission.ShowOrHideEmission(false, Color.black); 
                        OnCompleteCallback?.Invoke();
                    });
                    break;
            }
            // The sequence is registered even for a mode with no case, in which case it holds no
            // tweens.
            UpdateLightDict(hashCode, seq);
        }
        /// <summary>
        /// Returns the length of one step and, through loops, how many full cycles fit into
        /// duration.
        /// </summary>
        private static float GetLightInterval(float  duration, int flashTime , float interval, out int loops)
        {
            float standardInterval = duration/flashTime;
            // When duration is too short for the capped step, one cycle is stretched to fill
            // duration and loops is set to 0.
            if (standardInterval <= interval)
            {
                loops = 0;
                return standardInterval;
            }
            // Otherwise the step is the cap, and the loop count is floored, so the effect can end
            // before duration.
            loops = Mathf.FloorToInt(duration / (flashTime * interval));
            return interval;      
        }
        
        /// <summary>
        /// 获取一个圆形路径数组(以 方向 初始化，环绕 Up 向量，中心在 初始点 + 半径值)
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="direction">初始时方向</param>
        /// <param name="axis">环绕轴</param>
        /// <param name="centerPoint"></param>
        /// <param name="radius"></param>
        /// <param name="angle"></param>
        /// <param name="clockWise"></param>
        /// <param name="space">坐标空间是否是世界坐标还是本地坐标</param>
        /// <returns></returns>
        private static Vector3[] CirclePath(Transform drone, Vector3 direction, Vector3 axis, out Vector3 centerPoint, float radius, float angle = 5f, bool clockWise = true, Space space = Space.World)
        {
            // The centre lies radius units along direction from the drone; originPoint is the
            // vector from that centre back to the drone.
            centerPoint = direction * radius + drone.position;
            var originPoint = drone.position - centerPoint; //环绕方向（初始）
            // With the default 5 degree step, loopTimes is 72 and the array holds 73 points.
            var loopTimes = Mathf.FloorToInt(360f / angle); //环绕次数
            var pointArray = new Vector3[loopTimes + 1];
            pointArray[0] = drone.position;
            angle = clockWise ? angle : -angle;
            // Indices 1 to 71 are rotated copies of originPoint at 5, 10, … 355 degrees, and a
            // negative step reverses the winding.
            for (var i = 1; i <= loopTimes-1; i++)
            {
                var q = Quaternion.AngleAxis(angle * i, axis); //绕环绕轴旋转
                var direction1 = q * originPoint; //绕旋转后方向
                var offsetPos = direction1 + centerPoint;
                pointArray[i] = offsetPos;
            }
            // The last slot is set to the start point, which closes the loop at 360 degrees.
            pointArray[^1] = pointArray[0];
            return pointArray;
        }
        
        /// <summary>
        /// 获得正前方半圆 
        /// </summary>
        private static Vector3[] HalfCirclePath(Transform drone, Direction direction, float radius, float angle = 5f, bool clockWise = true, Space space = Space.World)
        {
            //圆心
            Vector3 centerPoint;
            // Each direction places the centre radius units away along that direction and picks a
            // rotation axis perpendicular to it.
            var axis = Vector3.zero;
            switch (direction)
            {
                case Direction.Forward :
                    centerPoint  = drone.forward * radius + drone.position;
                    axis = drone.right;
                    break;
                case Direction.Back :
                    centerPoint  = -drone.forward * radius + drone.position;
                    axis = -drone.right;
                    break;
                case Direction.Left :
                    centerPoint  = -drone.right * radius +drone.position;
                    axis = drone.forward;
                    break;
                case Direction.Right:
                    centerPoint = drone.right * radius + drone.position;
                    axis = -drone.forward;
                    break;
                default:
                    // For Up, Down or any other direction the centre is the world origin and the
                    // axis stays zero.
                    centerPoint = Vector3.zero;
                    break;
            }
            var originPoint = drone.position - centerPoint; //环绕方向（初始）
            // With a 5 degree step this is 72 / 2 + 1 = 37 points, covering 0 to 180 degrees.
            var loopTimes = Mathf.FloorToInt(360f / angle) /2 + 1 ; //环绕次数
            var pointArray = new Vector3[loopTimes];
            pointArray[0] = drone.position;
            angle = clockWise ? angle : -angle;
            // Each point rotates the start offset by i steps around the axis, so index 36 sits 180
            // degrees from the start, on the far side of the centre.
            for (var i = 1; i < loopTimes; i++)
            {
                var q = Quaternion.AngleAxis(angle * i, axis); //绕围绕轴旋转
                var direction1 = q * originPoint; //绕旋转后方向
                var offsetPos = direction1 + centerPoint;
                pointArray[i] = offsetPos; 
            }
            return pointArray;
        }
        
        /// <summary>
        /// 获取贝塞尔曲线特定的点
        /// </summary>
        private static Vector3 CalculateCubicBezierPoint( float t, Vector3 p0, Vector3 p1, Vector3 p2)
        {
            var u = 1 - t;
            var tt = t * t;
            var ut2 = u * u;
            // Evaluates (1-t)²·p0 + 2(1-t)t·p1 + t²·p2; t = 0 gives p0, t = 1 gives p2 and t = 0.5
            // gives 0.25·p0 + 0.5·p1 + 0.25·p2.
            var p = ut2 * p0 + 2 * u * t * p1 + tt * p2;
            return p;
        }
        
        /// <summary>
        /// 获取分段贝塞尔曲线上的插值数组，每 segmentNum 等分取一个值
        /// </summary>
        private static Vector3[] GetBezierPoints(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint, int segmentNum)
        {
            var path = new Vector3[segmentNum];
            // The loop runs from 1 to segmentNum, so t goes from 1/segmentNum to exactly 1 and the
            // start point is left out.
            for (var i = 1; i <= segmentNum; i++)
            {
                var t = i / (float)segmentNum;
                var pixel = CalculateCubicBezierPoint(t, startPoint, controlPoint, endPoint);
                // Index i-1 shifts the 1-based loop into the 0-based array, so the last element is
                // the end point.
                path[i-1] = pixel;
            }
            return path;
        }
    }
}
