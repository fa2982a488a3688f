/*
 * Starts the AR video feed once a drone is linked and watches for the link to drop. A coroutine
 * polls every half second. When a linked plane appears, it turns on the plane's RTP stream, plays
 * video on a port derived from the plane id, and queues AR environment setup for Update. A second
 * coroutine then polls each second until the link is gone and calls exitClick. OnDestroy turns the
 * stream off and stops the player.
 */
using com.zalbevia.f09.videocode;
using com.zalbevia.f09.ar;
using GameMain;
using GameFramework.Event;
using MAVLink;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.zalbevia.f09.arModule
{
    public class ARGameManager : MonoBehaviour
    {
        private VideoPlayer mVideoPlayer;
        private VideoDecodeSample mVideoDecodeSample;
        private ARModule mARModule;
        public bool QuitARGame { get; set; }

        private ushort planeid;

        /// <summary>
        /// Actions queued from video-player callbacks; Update runs one per frame.
        /// </summary>
        private Queue<System.Action> execQueue;

        private bool ar_is_running;

        IEnumerator startARTask()
        {
            while(ar_is_running == false)
            {
                if(GameMain.GameEntry.DroneMgr.LinkedPlane != null)
                {
                    // Waits half a second after the link appears before the stream is requested.
                    yield return new WaitForSeconds(0.5f);
                    ar_is_running = true;
                    planeid = GameEntry.DroneMgr.LinkedPlane.PlaneID;
                    // planeid is kept so OnDestroy can send the matching stream-off command.
                    GameEntry.DroneMgr.TCP_GroupCastML(CommunicationMgr.MavLink.Plane_Cmd_Swith_RTP(true, planeid), true);
                    mVideoPlayer.Play(CommunicationMgr.NetCommunication.GetLocalIP_Str(),
                                      9000 + 2 * planeid, () => {

                                      },
                                      () => {
                                          // Environment setup is deferred to Update rather than
                                          // run inside the callback; the loading event is fired at
                                          // once.
                                          execQueue.Enqueue(new System.Action(() => {

                                              mARModule.initEnv(mVideoPlayer.Texture2D);
                                          }));
                                          var evt = LoadingProgressEventArgs.Create(true);
                                          GameMain.GameEntry.Event.Fire(this, evt);
                                      }, () => {
                                          var evt = LoadingProgressEventArgs.Create(false);
                                          GameMain.GameEntry.Event.Fire(this, evt);
                                      }, (ErrCode code) => { });
                }
                else
                {
                    yield return new WaitForSeconds(0.5f);
                }
            }
            // Starts only after the loop exits, which happens once ar_is_running is set.
            StartCoroutine(monitorUAVTask());
        }

        IEnumerator monitorUAVTask()
        {
            while (GameMain.GameEntry.DroneMgr.LinkedPlane != null)
            {
                yield return new WaitForSeconds(1.0f);
            }
            exitClick();
        }

        public void exitClick()
        {
        }

        private void Start()
        {
            mVideoPlayer = GetComponent<VideoPlayer>();
            mVideoDecodeSample = GetComponent<VideoDecodeSample>();
            mARModule = GetComponent<ARModule>();
            execQueue = new Queue<System.Action>();
            StartCoroutine(startARTask());
        }

        void Update()
        {
            // Takes at most one queued action per frame, so several callbacks are spread over
            // frames in order.
            if(execQueue.Count != 0)
            {
                System.Action action = execQueue.Dequeue();
                action?.Invoke();
            }
        }

        private void OnDestroy()
        {
            // ?. skips the command when no plane is linked at teardown.
            GameMain.GameEntry.DroneMgr.LinkedPlane?.TCP_SendML<MAVLink.mavlink_plane_command_t>(CommunicationMgr.MavLink.Plane_Cmd_Swith_RTP(false, planeid), true);
            mVideoPlayer.Stop(null);
        }
    }
}
