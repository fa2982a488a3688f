/*
 * Plays a stream from a fixed host and port through this GameObject's VideoPlayer and logs the
 * start, playing, stop and error callbacks. Start replaces the serialized reference with
 * GetComponent, and stopPlay stops only when a player exists.
 */
using com.zalbevia.f09.videocode;
using UnityEngine;

// 播放示例
public class AndroidHWDecodeSample : MonoBehaviour
{
	[SerializeField]
	VideoPlayer videoPlayer;

	void Start ()
	{
		videoPlayer = GetComponent<VideoPlayer> ();
	}

    public void startPlay()
    {
		videoPlayer.Play("192.168.100.63", 8000, 
			// Start
			() => 
				{
					Debug.Log("Start:");
				},
			// Playing
			() =>
			{
				Debug.Log("Playing");
			},

			// Stop
			() =>
				{
					Debug.Log("Stop");
				},

			// OnError
			(e) =>
				{
					Debug.LogError(e);
				});
    }

    public void stopPlay()
    {
        if(videoPlayer)
        {
            videoPlayer.Stop();
        }
    }

	// Update is called once per frame
	void Update () {

	}
}
