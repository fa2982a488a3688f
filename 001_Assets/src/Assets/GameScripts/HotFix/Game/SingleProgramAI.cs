/*
 * Runs one-shot pose or object detection on the current video frame and reports the result through
 * a callback. The frame is the Texture2D of the first VideoPlayer found in the scene; with no
 * player or frame the callback fires at once with "not found". The AIModule on the same GameObject
 * is fetched or added on first use and cached. Each detect call stops any earlier task of the same
 * kind, starts a new one, and stops it again in the first result callback, so a call yields one
 * answer.
 */
using System;
using com.zalbevia.f09.videocode;
using UnityEngine;

namespace com.zalbevia.f09.ai
{
    /// <summary>
    /// 单机编程AI识别：在图传画面上识别一次姿态/物体，回调识别结果
    /// </summary>
    public class SingleProgramAI : MonoBehaviour
    {
        private AIModule m_AIModule;

        /// <summary>
        /// Lazy lookup: an AIModule already on the GameObject is reused, and one is added only when
        /// none exists.
        /// </summary>
        private AIModule GetAIModule()
        {
            if (m_AIModule == null)
            {
                m_AIModule = GetComponent<AIModule>();
            }
            if (m_AIModule == null)
            {
                m_AIModule = gameObject.AddComponent<AIModule>();
            }
            return m_AIModule;
        }

        private static Texture2D GetVideoTexture()
        {
            // Searches the scene on every call, so a VideoPlayer created or destroyed between
            // calls is picked up.
            VideoPlayer videoPlayer = FindObjectOfType<VideoPlayer>();
            return videoPlayer == null ? null : videoPlayer.Texture2D;
        }

        /// <summary>
        /// 识别姿态，回调(姿态ID, 是否识别到)
        /// </summary>
        public void PoseDetect(int poseId, Action<int, bool> callback)
        {
            Texture2D texture = GetVideoTexture();
            // No frame: the callback runs synchronously with false and no AI task is started.
            if (texture == null)
            {
                callback?.Invoke(poseId, false);
                return;
            }

            AIModule aiModule = GetAIModule();
            // Stops a pose task still running from an earlier call before starting the new one.
            aiModule.StopTaskPoseDectet();
            aiModule.StartTaskPoseDectet(texture, (count, poseData) =>
            {
                // Stopping inside the callback makes the task answer once, not on every frame.
                aiModule.StopTaskPoseDectet();
                // True only if something was detected and the reported pose matches: poseId 3
                // gives true only when poseData.ID is (PoseID)3.
                callback?.Invoke(poseId, count > 0 && poseData.ID == (PoseID)poseId);
            });
        }

        /// <summary>
        /// 识别物体，回调(物体ID, 是否识别到, 物体所在区域)
        /// </summary>
        public void ObjectDetect(int objectId, Action<int, bool, DetectObjectData?> callback)
        {
            Texture2D texture = GetVideoTexture();
            if (texture == null)
            {
                callback?.Invoke(objectId, false, null);
                return;
            }

            AIModule aiModule = GetAIModule();
            aiModule.StopTaskObjectDectet();
            aiModule.StartTaskObjectDectet(texture, (count, objects) =>
            {
                aiModule.StopTaskObjectDectet();
                // The first of the count entries whose ID matches wins, and its region is passed
                // on.
                for (int i = 0; i < count; i++)
                {
                    if (objects[i].ID == (ObjectID)objectId)
                    {
                        callback?.Invoke(objectId, true, objects[i]);
                        return;
                    }
                }
                // Nothing matched, or count was 0: reports false with no region.
                callback?.Invoke(objectId, false, null);
            });
        }

        /// <summary>
        /// 停止识别
        /// </summary>
        public void StopTractDetect()
        {
            // The module is created only by a detect call, so before one there is nothing to stop.
            if (m_AIModule == null)
            {
                return;
            }

            m_AIModule.StopTaskPoseDectet();
            m_AIModule.StopTaskObjectDectet();
        }
    }
}
