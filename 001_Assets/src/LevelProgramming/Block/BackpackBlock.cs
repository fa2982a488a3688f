/*
 * Collectible block that animates into the backpack when the drone's collider enters its trigger.
 * The block first grows, then shrinks while ArcuteMove swings it along a curve toward
 * LevelGameUtility.BackpackWorldPoint. GetWorldPoint re-projects that point from the UI camera
 * into the main camera's view on each update. At the end the block hides and calls
 * FireUpdateCollectItemsEventArgs(0, 1). ResetBlockProperties kills any running tween and shows
 * the block again so the level can be replayed.
 */
using DG.Tweening;
using UnityEngine;

namespace LevelProgramming
{
    public class BackpackBlock : Block
    {
        /// <summary>
        /// Length in seconds of each of the two tween phases, so the full animation takes 1.4 s.
        /// </summary>
        private readonly float m_Duration = 0.7f;

        private Sequence m_Sequence = null;

        /// <summary>
        /// Seconds of arc motion accumulated by ArcuteMove; zeroed on init and on reset so a replay
        /// starts the arc from the origin.
        /// </summary>
        private float m_Delta = 0f;

        protected override void InitializeProperties()
        {
            base.InitializeProperties();
            gameObject.SetActive(true);
            m_Delta = 0f;
        }


        public override void ResetBlockProperties()
        {
            // The sequence is killed on its own as well as through DOKill on the transform, and
            // the block is shown again before the base reset.
            m_Sequence?.Kill();
            m_Sequence = null;

            m_CachedTransform.DOKill();
            gameObject.SetActive(true);
            m_Delta = 0f;
            base.ResetBlockProperties();
        }


        public override void UpdateInteractionPerformance(DroneProgramming.Direction direction, ref bool keepMoving)
        {
            // Moving down returns at once, leaving keepMoving as the caller passed it. Other
            // directions run the base handling and then force keepMoving to true.
            if (direction == DroneProgramming.Direction.Down)
            {
                return;
            }

            base.UpdateInteractionPerformance(direction, ref keepMoving);
            keepMoving = true;
        }


        /// <summary>
        /// Phase one runs from 0 to 0.7 s and scales the block to 1.3 times its original scale.
        /// Phase two is inserted at 0.7 s; it shrinks the block to zero, and each of its updates
        /// moves the block along the arc. The sequence's completion deactivates the object and
        /// reports the pickup.
        /// </summary>
        private void BackpackCollectionAnimation()
        {
            UpdatePosition(m_OriginPosition);

            //从起始点到终点的距离
            var distance = Vector3.Distance(m_OriginPosition, Camera.main.transform.position);
            // The distance above is measured once, from the original position, and fixes the depth
            // at which the UI end point is re-projected on each update.
            var endPoint = LevelGameUtility.BackpackWorldPoint;
            //UI的世界坐标
            m_Sequence?.Kill();
            m_Sequence = DOTween.Sequence();
            var sourceScale = m_OriginLocalScale * 1.3f;
            m_Sequence.Join(m_CachedTransform.DOScale(sourceScale, m_Duration).SetEase(Ease.Linear));
            m_Sequence.Insert(m_Duration, m_CachedTransform.DOScale(Vector3.zero, m_Duration).SetEase(Ease.Linear)
                .OnUpdate(() =>
                {
                    var worldEndPoint = GetWorldPoint(endPoint, distance);
                    ArcuteMove(m_OriginPosition, worldEndPoint);
                })).OnComplete(() =>
            {
                gameObject.SetActive(false);
                FireUpdateCollectItemsEventArgs(0, 1);
            });
            m_Sequence.Play();
        }

        /// <summary>
        /// 弧度移动
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="endPoint"></param>
        private void ArcuteMove(Vector3 startPoint, Vector3 endPoint)
        {
            // Uses as pivot the midpoint of start and end, shifted one unit toward -x, and slerps
            // the start and end offsets from it to bend the path. Example: start (0,0,0) and end
            // (0,4,0) give pivot (-1,2,0) and offsets (1,-2,0) and (1,2,0); halfway the block is
            // near (1.24,2,0). Slerp clamps t = m_Delta / 0.5, so the arc ends after 0.5 s of
            // updates.
            m_Delta += Time.deltaTime;
            var midPoint = (startPoint + endPoint) / 2;
            midPoint -= Vector3.right;
            var vecStart = startPoint - midPoint;
            var vecEnd = endPoint - midPoint;
            m_CachedTransform.position = Vector3.Slerp(vecStart, vecEnd, m_Delta / 0.5f);
            m_CachedTransform.position += midPoint;
        }

        /// <summary>
        /// 获取屏幕坐标的世界坐标
        /// </summary>
        /// <param name="point"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        private Vector3 GetWorldPoint(Vector3 point, float distance)
        {
            // Projects the UI-space point to screen pixels through the UI camera, then unprojects
            // it through the main camera at the given depth.
            Vector3 worldPoint = RectTransformUtility.WorldToScreenPoint(
                GameMain.GameEntry.CameraManager.UICamera, point);
            worldPoint.z = distance;
            return Camera.main.ScreenToWorldPoint(worldPoint);
        }


        /// <summary>
        /// Maps a world position through the main camera to screen space, then back out through the
        /// UI camera.
        /// </summary>
        private Vector3 UpdatePosition(Vector3 position)
        {
            var screenPos = Camera.main.WorldToScreenPoint(position);
            var position2 = GameMain.GameEntry.CameraManager.UICamera.ScreenToWorldPoint(screenPos);
            return position2;
        }


        private void OnTriggerEnter(Collider other)
        {
            if (other == null)
            {
                return;
            }

            if (other.transform == null)
            {
                return;
            }

            if (Drone == null)
            {
                return;
            }

            if (m_InteractComplete)
            {
                return;
            }

            // Only the drone's transform starts collection, matched by hash code.
            // m_InteractComplete is set before the animation starts, so further trigger entries
            // are ignored while it stays set.
            if (other.transform.GetHashCode() == Drone.GetHashCode())
            {
                m_InteractComplete = true;
                BackpackCollectionAnimation();
            }
        }
    }
}
