/*
 * Starts and stops one plane's video stream. StartPlay sends a switch-on command for the given id
 * over the linked plane's TCP link, then plays from the local IP on a port derived from that id.
 * StopPlay stops the player and then sends the switch-off command for the stored m_PlaneId. With
 * no linked plane the command is skipped, but playback still starts. A player error becomes a
 * StopPlay with the caller's error callback. Callers are notified through the per-call arguments
 * and the public callback fields.
 */
using System;
using com.zalbevia.f09.videocode;
using GameMain;
using UnityEngine;

// 播放示例
public class VideoDecodeSample : MonoBehaviour
{
	[SerializeField]
	private VideoPlayer m_VideoPlayer;
	
	private LinkedPlane LinkedPlane => GameEntry.DroneMgr.LinkedPlane;

	public Action VideoPlayingCallback = null;
	public Action VideoStoppedCallback = null;
	
	[SerializeField] 
	private ushort m_PlaneId;
	
	Coroutine m_Coroutine = null;
	void Awake ()
	{
		m_VideoPlayer = GetComponent<VideoPlayer> ();
	}

	void Start()
	{

	}

	/// <summary>
	/// 开始视频
	/// </summary>
	/// <param name="id"></param>
	/// <param name="playingCallback"></param>
	/// <param name="errorCallback"></param>
	public void StartPlay(ushort id, Action playingCallback = null, Action errorCallback = null)
	{
		if (this.m_Coroutine != null)
		{
			StopCoroutine(m_Coroutine);
		}

		m_PlaneId = id;
		
		// Running the work inside the stored coroutine lets a later StartPlay, StopPlay or
		// OnDestroy cancel it if it hasn't run yet.
		this.m_Coroutine = CoroutineUtility.WaitSeconds(this, 0f, () =>
		{
			LinkedPlane?.TCP_SendML(CommunicationMgr.MavLink.Plane_Cmd_Swith_RTP(true,id));
			// 端口 = 9000 + 2 × 编号
			var port = 9000 + 2 * id;
			this.m_VideoPlayer.Play(CommunicationMgr.NetCommunication.GetLocalIP_Str(), port,
				// Start
				() => 
				{
					Debug.Log($"OnStart callback invoked, start video! id={id}");
				},
				// Playing
				() =>
				{
					Debug.Log("OnPlaying callback invoked, playing video!");
					
					playingCallback?.Invoke();
					VideoPlayingCallback?.Invoke();
				},
				// Stop
				() =>
				{
					Debug.Log("OnStopped callback invoked, stopped video!");
				},
				// OnError
				(e) =>
				{
					Debug.LogError($"OnError callback invoked, ErrorCode={e}");
					this.StopPlay(errorCallback);
				}
				); 
		});
	}
	
	/// <summary>
	/// 停止视频
	/// </summary>
	/// <param name="stoppedCallback"></param>
	public void StopPlay(Action stoppedCallback = null)
	{
		if (this.m_Coroutine != null)
		{
			StopCoroutine(m_Coroutine);
		}

		m_Coroutine = null;
		// The switch-off command and both stop notices are sent from the callback given to Stop
		// rather than right away.
		this.m_VideoPlayer.Stop(()=>
		{
			LinkedPlane?.TCP_SendML(CommunicationMgr.MavLink.Plane_Cmd_Swith_RTP(false,m_PlaneId));
			stoppedCallback?.Invoke();
			VideoStoppedCallback?.Invoke();
		});
	}

	private void OnDestroy()
	{
		if (this.m_Coroutine != null)
		{
			StopCoroutine(m_Coroutine);
		}
		
		m_Coroutine = null;
		if (this.m_VideoPlayer)
		{
			// On destroy only the switch-off command is sent, and neither stop callback is
			// invoked.
			this.m_VideoPlayer.Stop(()=>
			{
				LinkedPlane?.TCP_SendML(CommunicationMgr.MavLink.Plane_Cmd_Swith_RTP(false,m_PlaneId));
			});
		}
	}
}
