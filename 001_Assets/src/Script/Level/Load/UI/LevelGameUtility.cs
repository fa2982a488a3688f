/*
 * Provides static helpers for the level game: turning position strings into vectors, mapping
 * direction and color enums, and probing the scene with raycasts around a drone. The probes decide
 * whether a move must be cut short; when it is, the drone is tweened with DOTween back onto the
 * center of the ground block below it and turned to the nearest world axis, with the caller's
 * callback run when the tween ends. Other helpers search the scene for fruit tree, guidepost and
 * shattering land blocks near the drone and report them by a hash code, 0 meaning none.
 * GrabbingFruitBasket is shared state: while it is true every downward or sideways probe starts
 * 0.15 below the drone instead of 0.05 above it.
 */
using System;
using DG.Tweening;
using DroneProgramming;
using GameMain;
using GameMain.Constant;
using LitJson;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LevelProgramming
{
    /// <summary>
    /// 闯关工具类
    /// </summary>
    public static class LevelGameUtility
    {
        /// <summary>
        /// 是否抓着水果篮
        /// </summary>
        public static bool GrabbingFruitBasket = false;
        /// <summary>
        /// 闯关游戏倍速
        /// </summary>
        public static float LevelGameSpeed = 1f;
        public static Vector3 BackpackWorldPoint = Vector3.zero;
        public static Vector3 DiamondWorldPoint = Vector3.zero;
        public static int CurrentDropNumbers = 0;
        public static int CurrentManureNumbers = 0;
        /// <summary>
        /// The flip tweens are kept here so the Flip branch of DOTweenMoveAndRotate can kill just
        /// these tweens rather than calling DOKill, which would stop every tween on the drone.
        /// </summary>
        public static Tween DroneFlipMoveTween = null;
        public static Tween DroneFlipRotateTween = null;

        /// <summary>
        /// 发送场景信息到H5
        /// </summary>
        /// <param name="htmlInfos"></param>
        public static void SendMessageToHtml(LevelHtmlInfos htmlInfos)
        {
            // Serializes the whole info object to JSON with LitJson and posts that text to the web
            // view.
            string levelMessage = JsonMapper.ToJson(htmlInfos);
            GameMain.GameEntry.WebView.WebViewPostMessage(levelMessage);
        }

        /// <summary>
        /// 射线检测
        /// </summary>
        /// <param name="origin">射线发出的点</param>
        /// <param name="direction">方向</param>
        /// <param name="hit">击中返回的点</param>
        /// <param name="maxDistance">最大距离</param>
        /// <param name="layerMask">想要碰撞的那一层</param>
        /// <returns>击中返回true，否则返回false</returns>
        public static bool GetRaycastHit(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity,
            int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.Ignore)
        {
            // Trigger colliders are ignored unless the caller passes another
            // QueryTriggerInteraction; the hit out value is only meaningful when this returns
            // true.
            Ray ray = new Ray(origin, direction);
            return Physics.Raycast(ray, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>
        /// 将指定字符串转换为Vector3
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Vector3 VectorParse(string value, bool rateValue)
        {
            // Null or empty text gives the origin instead of throwing.
            if (string.IsNullOrEmpty(value))
            {
                return Vector3.zero;
            }

            // At least three comma-separated parts are needed or indexing throws; any parts after
            // the third are ignored.
            string[] pointArray = value.Split(',');
            float x, y, z;
            if (rateValue)
            {
                // Integer form with per-axis scaling, e.g. "2,4,10" gives (1, 2, 3); a non-integer
                // part makes int.Parse throw.
                x = int.Parse(pointArray[0]) * 0.5f;
                y = int.Parse(pointArray[1]) * 0.5f;
                z = int.Parse(pointArray[2]) * 0.3f;
            }
            else
            {
                // Scaled by 1/100, e.g. "150,30,75" gives (1.5, 0.3, 0.75).
                x = ParseUtility.ParseFloat(pointArray[0]) / 100f;
                y = ParseUtility.ParseFloat(pointArray[1]) / 100f;
                z = ParseUtility.ParseFloat(pointArray[2]) / 100f;
            }

            Vector3 endValue = new Vector3(x, y, z);
            return endValue;
        }

        /// <summary>
        /// 依据无人机自身方向以及枚举转化为真实方向
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public static Vector3 GetDirection(Transform drone, Direction direction)
        {
            Vector3 realDirection;
            // Uses the drone's own local axes, so the result turns with the drone; any unlisted
            // value falls back to forward.
            switch (direction)
            {
                case Direction.Up:
                    realDirection = drone.up;
                    break;
                case Direction.Down:
                    realDirection = -drone.up;
                    break;
                case Direction.Forward:
                    realDirection = drone.forward;
                    break;
                case Direction.Back:
                    realDirection = -drone.forward;
                    break;
                case Direction.Left:
                    realDirection = -drone.right;
                    break;
                case Direction.Right:
                    realDirection = drone.right;
                    break;
                default:
                    realDirection = drone.forward;
                    break;
            }

            return realDirection;
        }

        public static Color GetDroneLight(ColorMode colorMode)
        {
            Color lightColor;
            switch (colorMode)
            {
                case ColorMode.RedColor:
                    lightColor = Color.red;
                    break;
                case ColorMode.OrangeColor:
                    // Orange has no built-in Unity constant, so it is given as RGB (1, 0.68, 0);
                    // purple maps to magenta and unknown modes to red.
                    lightColor = new Color(1, 0.68f, 0, 1);
                    break;
                case ColorMode.YellowColor:
                    lightColor = Color.yellow;
                    break;
                case ColorMode.GreenColor:
                    lightColor = Color.green;
                    break;
                case ColorMode.CyanColor:
                    lightColor = Color.cyan;
                    break;
                case ColorMode.BlueColor:
                    lightColor = Color.blue;
                    break;
                case ColorMode.PurpleColor:
                    lightColor = Color.magenta;
                    break;
                default:
                    lightColor = Color.red;
                    break;
            }
            return lightColor;
        }

        /// <summary>
        /// 获取最近果树的坐标
        /// </summary>
        /// <param name="drone"></param>
        public static Vector3 GetDroneDirectionByNearestFruitTree(Transform drone, int radius, out int blockHashCode,
            MoveCommandsFunctionName moveCommand)
        {
            // Returns the found tree center at the drone's height; the hash code comes back
            // through blockHashCode, and stays 0 on a miss.
            bool hasFruitTreeBlock =
                HasNearestFruitTree(drone, radius, out Vector3 fruitTreePosition, out blockHashCode, moveCommand);
            fruitTreePosition.y = drone.position.y;
            if (!hasFruitTreeBlock)
            {
                // With no tree found the target is half the radius straight ahead, e.g. radius 2
                // gives a point one unit in front of the drone.
                return 0.5f * radius * drone.forward + drone.position;
            }

            return fruitTreePosition;
        }

        /// <summary>
        /// 寻找最近的果树，如果除悬停之外的果树，半径没达到，就会没法获取最近果树的HashCode
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="fruitTreePosition"></param>
        /// <param name="blockHashCode"></param>
        /// <param name="moveCommand"></param>
        /// <returns></returns>
        private static bool HasNearestFruitTree(Transform drone, int radius, out Vector3 fruitTreePosition,
            out int blockHashCode, MoveCommandsFunctionName moveCommand)
        {
            fruitTreePosition = Vector3.zero;
            blockHashCode = 0;
            // Only hovering and rotate-around-point commands search for trees; every other command
            // reports no tree with a zero hash.
            switch (moveCommand)
            {
                case MoveCommandsFunctionName.Hovering:
                    return HasNearestFruitTreeWhenMoveCommandsFunctionNameIsHovering(drone, out fruitTreePosition, out blockHashCode);
                case MoveCommandsFunctionName.RotateAroundPoint:
                    return HasNearestFruitTreeWhenMoveCommandsFunctionNameIsRotateAroundPoint(drone, radius,
                        out fruitTreePosition, out blockHashCode);
                default:
                    return false;
            }
        }

        private static bool HasNearestFruitTreeWhenMoveCommandsFunctionNameIsHovering(Transform drone, out Vector3 fruitTreePosition,
            out int blockHashCode)
        {
            fruitTreePosition = Vector3.zero;
            blockHashCode = 0;
            // Scans the whole scene for the block type on every call.
            FruitTreeBlock[] fruitTreeBlocks = Object.FindObjectsOfType<FruitTreeBlock>();
            if (fruitTreeBlocks == null||fruitTreeBlocks.Length==0)
            {
                return false;
            }

            int fruitTreeLength = fruitTreeBlocks.Length;
            // Matching is horizontal only: each tree position takes the drone's height before the
            // 0.75 distance test.
            float distance = 0.75f;
            Vector3 position = fruitTreeBlocks[0].Position;
            position.y = drone.position.y;
            if (Vector3.Distance(position, drone.position) <= distance &&
                fruitTreeBlocks[0].MoveCommand == MoveCommandsFunctionName.Hovering&&
                !fruitTreeBlocks[0].InteractComplete)
            {
                fruitTreePosition = position;
                blockHashCode = fruitTreeBlocks[0].CenterBlock.GetHashCode();
                return true;
            }

            // Starts at index 1 because index 0 was tested above; returns the first qualifying
            // tree in array order, not the closest one.
            for (int i = 1; i < fruitTreeLength; i++)
            {
                if (fruitTreeBlocks[i].MoveCommand == MoveCommandsFunctionName.Hovering&&
                    !fruitTreeBlocks[i].InteractComplete)
                {
                    position = fruitTreeBlocks[i].Position;
                    position.y = drone.position.y;
                    if (Vector3.Distance(position, drone.position) <= distance)
                    {
                        fruitTreePosition = position;
                        blockHashCode = fruitTreeBlocks[i].CenterBlock.GetHashCode();
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool HasNearestFruitTreeWhenMoveCommandsFunctionNameIsRotateAroundPoint(Transform drone, int radius,
            out Vector3 fruitTreePosition, out int blockHashCode)
        {
            fruitTreePosition = Vector3.zero;
            blockHashCode = 0;
            FruitTreeBlock[] fruitTreeBlocks = Object.FindObjectsOfType<FruitTreeBlock>();
            if (fruitTreeBlocks == null || fruitTreeBlocks.Length == 0)
            {
                return false;
            }

            int fruitTreeLength = fruitTreeBlocks.Length;
            // A radius of 1 accepts centers within 0.75, and any other radius accepts within 1.45.
            float distance = radius == 1 ? 0.75f : 1.45f;
            Transform tempCenterBlock = fruitTreeBlocks[0].CenterBlock;
            // A tree whose Radius differs from the requested one, or that has no CenterBlock, gets
            // a point 9000 units away so it can never pass the distance test.
            fruitTreePosition = tempCenterBlock && fruitTreeBlocks[0].Radius==radius?tempCenterBlock.position : Vector3.forward * 9000f;
            fruitTreePosition.y = drone.position.y;
            if (Vector3.Distance(fruitTreePosition, drone.position) <= distance &&
                fruitTreeBlocks[0].MoveCommand == MoveCommandsFunctionName.RotateAroundPoint&&
                !fruitTreeBlocks[0].InteractComplete)
            {
                blockHashCode = tempCenterBlock.GetHashCode();
                return true;
            }

            for (int i = 1; i < fruitTreeLength; i++)
            {
                if (fruitTreeBlocks[i].MoveCommand == MoveCommandsFunctionName.RotateAroundPoint&&
                    !fruitTreeBlocks[i].InteractComplete)
                {
                    // Trees sharing the center tested most recently are skipped, so several trees
                    // around one center are tested only once in a row.
                    if (!fruitTreeBlocks[i].CenterBlock ||
                        !tempCenterBlock ||
                        tempCenterBlock.GetHashCode() != fruitTreeBlocks[i].CenterBlock.GetHashCode())
                    {
                        tempCenterBlock = fruitTreeBlocks[i].CenterBlock;
                        fruitTreePosition = tempCenterBlock && fruitTreeBlocks[i].Radius==radius?tempCenterBlock.position : Vector3.forward * 9000f;
                        fruitTreePosition.y = drone.position.y;
                        if (Vector3.Distance(fruitTreePosition, drone.position) <= distance)
                        {
                            blockHashCode = tempCenterBlock.GetHashCode();
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 横移指令，如果发生碰撞时，判断左右哪端有块，调用回调
        /// </summary>
        /// <param name="drone"></param>
        /// <param name="clockWise"></param>
        /// <param name="interruptCallback"></param>
        /// <param name="completeCallback"></param>
        public static void CheckLeftOrRightBlock(Transform drone, bool clockWise, Action interruptCallback,
            Action completeCallback)
        {
            // Clockwise probes toward the drone's left, otherwise toward its right.
            Vector3 direction = clockWise ? -drone.right : drone.right;
            float distance = 0.2f;
            Vector3 tempPosition = GrabbingFruitBasket?drone.position+Vector3.down*0.15f: drone.position + Vector3.up * 0.05f;
            // A solid hit within 0.2 to the side interrupts the move and snaps the drone back; UI
            // and targetable-object layers are excluded from the mask.
            if (GetRaycastHit(tempPosition, direction, out RaycastHit hit, distance,
                ~((1 << Layer.UILayerId) | (1 << Layer.TargetableObjectLayerId))))
            {
                interruptCallback?.Invoke();
                DOTweenMoveAndRotate(drone, completeCallback);
                return;
            }

            // Otherwise a ray is cast down from the point 0.2 to the side to see what the drone
            // would fly over.
            if (GetRaycastHit(tempPosition + direction * distance, Vector3.down, out RaycastHit hit2, 500f,
                ~((1 << Layer.UILayerId) | (1 << Layer.TargetableObjectLayerId))))
            {
                Block block = hit2.transform.GetComponent<Block>();
                // Landing over something with no Block, or a Block that is not Flyable, also
                // interrupts; over a Flyable block nothing happens and neither callback runs.
                if (!block || !block.Flyable)
                {
                    interruptCallback?.Invoke();
                    DOTweenMoveAndRotate(drone, completeCallback);
                }
            }
            else
            {
                interruptCallback?.Invoke();
                DOTweenMoveAndRotate(drone, completeCallback);
            }
        }

        /// <summary>
        /// Matches a guidepost only when the drone is almost exactly above or below it (within 0.02
        /// horizontally) and within 0.275 of its height, e.g. guidepost y 1.0 accepts drone y from
        /// 0.725 to 1.275.
        /// </summary>
        public static bool HasNearestGuidepost(Transform drone, out int blockHashCode)
        {
            blockHashCode = 0;
            GuidepostBlock[] guidePostBlocks = Object.FindObjectsOfType<GuidepostBlock>();
            int guidePostLength = guidePostBlocks.Length;
            for (int i = 0; i < guidePostLength; i++)
            {
                Vector3 dronePosition = drone.position;
                Vector3 guidepostPosition = guidePostBlocks[i].Position;
                // Both heights are zeroed on copies so this first test is horizontal.
                guidepostPosition.y = dronePosition.y = 0f;
                if (Vector3.Distance(dronePosition, guidepostPosition) <= 0.02f)
                {
                    float dronePositionY = drone.position.y;
                    float guidepostPositionY = guidePostBlocks[i].Position.y;
                    if (dronePositionY <= guidepostPositionY + 0.275f && dronePositionY >= guidepostPositionY - 0.275f)
                    {
                        blockHashCode = guidePostBlocks[i].CachedTransform.GetHashCode();
                        return true;
                    }
                }
            }

            return false;
        }

        public static void CheckDroneAround(Transform drone, Action completeCallback)
        {
            // Eight world-space directions, going clockwise from front-left; these ignore the
            // drone's rotation.
            Vector3[] dirArray =
            {
                Vector3.left + Vector3.forward,
                Vector3.forward, Vector3.right + Vector3.forward,
                Vector3.right, Vector3.right + Vector3.back,
                Vector3.back, Vector3.left + Vector3.back, Vector3.left
            };

            int dirLength = dirArray.Length;
            for (int i = 0; i < dirLength; i++)
            {
                // Stops at the first direction that triggers a snap-back, so the callback is
                // scheduled at most once.
                if (CheckDroneAround(drone, dirArray[i], completeCallback))
                {
                    return;
                }
            }
        }

        private static bool CheckDroneAround(Transform drone, Vector3 direction, Action callback)
        {
            Vector3 droneCenterPoint = GrabbingFruitBasket?drone.position+Vector3.down*0.15f: drone.position + Vector3.up * 0.05f;
            float distance = 0.2f;
            bool b = GetRaycastHit(droneCenterPoint, direction, out RaycastHit hit, distance,
                ~((1 << Layer.UILayerId) | (1 << Layer.TargetableObjectLayerId)));
            Debug.DrawLine(droneCenterPoint, droneCenterPoint + direction.normalized * distance, Color.red);
            if (b)
            {
                Debug.Log($"向下检测到物体{hit.transform.name} droneCenterPoint:{droneCenterPoint},direction:{direction}");
                Debug.DrawLine(droneCenterPoint, direction, Color.red, 3f);
                DOTweenMoveAndRotate(drone, callback);

                return true;
            }


            // Diagonals are not normalized, so their downward probe sits about 0.28 away (0.2 ×
            // √2), while cardinal probes sit 0.2 away.
            Vector3 tempPosition = droneCenterPoint + direction * distance;
            Debug.DrawLine(tempPosition, Vector3.down * 500, Color.blue);
            if (GetRaycastHit(tempPosition, Vector3.down, out RaycastHit hit2, 500f,
                ~((1 << Layer.UILayerId) | (1 << Layer.TargetableObjectLayerId))))
            {
                // A hit at zero or negative distance is treated as blocked and snaps the drone
                // back.
                if (hit2.distance <= 0f)
                {
                    //这里是由于距离为负数，可能遇到坡道
                    Debug.Log($"向下进行射线检测，射线距离小于等于0 tempPosition:{tempPosition},direction:{direction}");
                    Debug.DrawRay(tempPosition, tempPosition + Vector3.down * 10f, Color.red, 3f);

                    DOTweenMoveAndRotate(drone, callback);

                    return true;
                }

                Block block = hit2.transform.GetComponent<Block>();
                if (!block || !block.Flyable)
                {
                    Debug.Log($"向下进行射线检测，检测到地图块且地图块不可飞跃 tempPosition:{tempPosition},direction:{direction}");
                    Debug.DrawLine(tempPosition, tempPosition + Vector3.down * 10f, Color.red, 3f);
                    DOTweenMoveAndRotate(drone, callback);

                    return true;
                }
            }
            else
            {
                Debug.Log($"向下进行射线检测，检测不到任何物体 tempPosition:{tempPosition},direction:{direction}");
                Debug.DrawLine(tempPosition, tempPosition + Vector3.down * 10f, Color.red, 3f);
                DOTweenMoveAndRotate(drone, callback);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Kills all tweens on the drone first so the snap is not fought by a running move; moves
        /// and turns together in 0.5 s, with the callback tied to the move.
        /// </summary>
        private static void DOTweenMoveAndRotate(Transform drone, Action callback)
        {
            drone.DOKill();
            Vector3 targetPoint = TargetPoint(drone);
            Vector3 lookDir = Quaternion.LookRotation(GetLookDirection(drone)).eulerAngles;
            float timeRate = 0.5f;
            drone.DOMove(targetPoint, timeRate).SetEase(Ease.Linear).OnComplete(() => { callback?.Invoke(); });
            drone.DORotate(lookDir, timeRate).SetEase(Ease.Linear);
        }

        public static int GetLandShatteredBlockHashCode(Transform drone,Direction direction)
        {
            int blockHashCode = 0;
            Vector3 moveDir = GetDirection(drone, direction);
            // Probes half a unit ahead in the move direction, starting from the same offset origin
            // as the other probes.
            Vector3 tempPosition = (GrabbingFruitBasket?drone.position + Vector3.down * 0.15f: drone.position + Vector3.up*0.05f) + moveDir*0.5f;
            if (GetRaycastHit(tempPosition, Vector3.down, out RaycastHit hit, 500f,
                ~( (1 << Layer.UILayerId) | (1 << Layer.TargetableObjectLayerId) )))
            {
                LandShatteredBlock block = hit.transform.GetComponent<LandShatteredBlock>();
                if (block)
                {
                    // The hash is taken from the hit transform, so callers must compare it with
                    // transform hashes; anything else below gives 0.
                    blockHashCode = hit.transform.GetHashCode();
                }
            }

            return blockHashCode;
        }

        /// <summary>
        /// TargetPoint is computed before the switch, even for branches that do not move the drone.
        /// </summary>
        public static void DOTweenMoveAndRotate(Transform drone, MoveCommandsFunctionName moveCommands,
            bool killFlipRotateTween = false, Action callback = null)
        {
            Vector3 targetPoint = TargetPoint(drone);
            float timeRate = 0.5f;
            switch (moveCommands)
            {
                // Horizontal movement and unlisted commands do not move the drone: they kill its
                // tweens and call back at once.
                case MoveCommandsFunctionName.HorizontalMovement:
                    drone.DOKill();
                    callback?.Invoke();
                    break;
                // Only the stored flip tweens are killed, so with killFlipRotateTween false the
                // flip rotation keeps running while the drone moves to the target.
                case MoveCommandsFunctionName.Flip:
                    DroneFlipMoveTween?.Kill();
                    if (killFlipRotateTween)
                    {
                        DroneFlipRotateTween?.Kill();
                    }

                    drone.DOMove(targetPoint, timeRate).SetEase(Ease.Linear).OnComplete(() => { callback?.Invoke(); });
                    break;
                case MoveCommandsFunctionName.RotateAroundPoint:
                    drone.DOKill();
                    Vector3 lookDir = Quaternion.LookRotation(GetLookDirection(drone)).eulerAngles;
                    drone.DOMove(targetPoint, timeRate).SetEase(Ease.Linear);
                    // Here the callback is tied to the rotation rather than the move; both last
                    // 0.5 s.
                    drone.DORotate(lookDir, timeRate).SetEase(Ease.Linear).OnComplete(() => { callback?.Invoke(); });
                    break;
                case MoveCommandsFunctionName.MoveToPoint:
                case MoveCommandsFunctionName.MoveByEllipticCurve:
                    drone.DOKill();
                    drone.DOMove(targetPoint, timeRate).SetEase(Ease.Linear).OnComplete(() => { callback?.Invoke(); });
                    break;
                case MoveCommandsFunctionName.EmitLaser:
                    drone.DOKill();
                    // Laser moves take 2 s instead of 0.5 s.
                    drone.DOMove(targetPoint, 2f).SetEase(Ease.Linear).OnComplete(() => { callback?.Invoke(); });
                    break;
                default:
                    drone.DOKill();
                    callback?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Picks whichever of forward, back, left or right is closest in angle to the drone's
        /// forward, e.g. facing 30° to the right gives angles 30, 150, 60, 120 and so forward; at
        /// an exact tie the earlier axis in that list wins.
        /// </summary>
        private static Vector3 GetLookDirection(Transform drone)
        {
            int index = GetMinValue<float>(new[]
            {
                Vector3.Angle(drone.forward, Vector3.forward),
                Vector3.Angle(drone.forward, Vector3.back),
                Vector3.Angle(drone.forward, Vector3.left),
                Vector3.Angle(drone.forward, Vector3.right)
            });
            switch (index)
            {
                case 0:
                    return Vector3.forward;

                case 1:
                    return Vector3.back;

                case 2:
                    return Vector3.left;

                case 3:
                    return Vector3.right;

                default: return Vector3.forward;
            }
        }

        /// <summary>
        /// Returns the index of the smallest element; only a strictly smaller value replaces the
        /// running minimum, so the first of equal minima is kept. An empty array throws on
        /// arrays[0].
        /// </summary>
        private static int GetMinValue<T>(T[] arrays) where T : IComparable
        {
            int index = 0;
            T temp = arrays[0];
            for (int i = 0; i < arrays.Length - 1; i++)
            {
                for (int k = i + 1; k < arrays.Length; k++)
                {
                    if (arrays[k].CompareTo(temp) < 0)
                    {
                        temp = arrays[k];
                        index = k;
                    }
                }
            }

            return index;
        }

        private static float GetTargetHeight(Transform drone)
        {
            GetRaycastHit(GrabbingFruitBasket?drone.position + Vector3.down*0.15f: drone.position + Vector3.up * 0.05f, Vector3.down, out RaycastHit hit, 500f,
                ( 1<<Layer.GroundLayerId ));
            float dronePositionY = drone.position.y;
            // Snaps height to bands of 30 hundredths offset by 5, e.g. y 1.0 gives 100/30 = 3
            // (integer division), so 3 × 30 + 5 = 95.
            int targetHeight = (Mathf.Abs(Mathf.FloorToInt(dronePositionY * 100) / 30) *
                                30) + 5;
            if (dronePositionY * 100 - targetHeight >= 0)
            {
                // At or above the band mark the result is 15 higher, e.g. 95 gives 1.1, capped at
                // 1.8.
                float aboveHeight = (targetHeight + 15) /
                                    100f;

                if (aboveHeight >= 1.8f)
                {
                    return 1.8f;
                }

                return aboveHeight;
            }

            // Below the mark the band drops 15, e.g. y 0.92 gives mark 95 and underHeight 0.8; if
            // the 0.12 gap to it reaches the ground ray distance, the ground-relative height is
            // used, but never less than 0.2.
            float underHeight = (targetHeight - 15) / 100f;
            float tempPos = dronePositionY - underHeight;
            float tempPos2 = dronePositionY - hit.distance;
            if (tempPos >= hit.distance)
            {
                //如果检测射线距离小于规定的安全距离
                if (tempPos2 <= 0.2f)
                {
                    return 0.2f;
                }

                return tempPos2;
            }

            return underHeight;
        }

        /// <summary>
        /// Only the ground layer is probed; with no ground hit, or a hit without a Block, the
        /// drone's current position is returned unchanged.
        /// </summary>
        public static Vector3 TargetPoint(Transform drone)
        {
            Vector3 result = drone.position;
            if (!GetRaycastHit( GrabbingFruitBasket?drone.position+Vector3.down*0.15f: drone.position + Vector3.up * 0.05f, Vector3.down, out RaycastHit hit, 500f,1<<Layer.GroundLayerId) ||
                hit.transform == null)
            {
                return result;
            }

            Block block = hit.transform.GetComponent<Block>();
            if (!block)
            {
                return result;
            }
            
            // On a stairway the height is raised to the step top plus 0.15 when that is higher;
            // with the basket held the drone's height is taken 0.2 lower, both for the comparison
            // and as the value kept.
            if (block is LandStairwayBlock landStairwayBlock)
            {
                //斜坡检测射线比较远，所以射线检测的坡道Y不一定是设置的比如3个空格只是+2.1
                float y = landStairwayBlock.Position.y + 0.15f;
                float dronePositionY = GrabbingFruitBasket?drone.position.y-0.2f: drone.position.y;
                result.y = y >= dronePositionY ? y : dronePositionY;
            }

            // x and z snap to the block center while y keeps the drone's height except on
            // stairways, e.g. a drone at (1.3, 0.8, 2.1) over a block centered at (1, 0, 2)
            // targets (1, 0.8, 2).
            result.x = block.Position.x;
            result.z = block.Position.z;
            return result;
        }
    }
}
