/*
 * Shows either a local image file or a local video in the same RawImage overlay. Opening either
 * viewer activates the GameObject. Clicking the background deactivates it, which runs OnDisable
 * and stops the video.
 */
using CCommon;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

public class MedioViewer:MonoBehaviour
{
    [SerializeField]
    private Button BackGround;

    [SerializeField] 
    private RawImage AlbumImage;

    [SerializeField] 
    private RenderTexture VideoTexture;

    [SerializeField]
    private VideoPlayer m_VideoPlayer;

    private void Awake()
    {
        m_VideoPlayer.targetTexture = VideoTexture;
        BackGround.onClick.AddListener(()=>this.gameObject.SetActive(false));
    }

    void OnDisable()
    {
        m_VideoPlayer.Stop();
    }

    public void VeiwPhoto(string filePath)
    {
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }
        CommonExpansion.LoadTextureAsyn(AlbumImage,"file://"+filePath);
    }
    
    public void VeiwLocalVideo(string filePath)
    {
        if (!this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
        }
        Debug.Log("VeiwLocalVideo:"+filePath);
        // The RawImage is pointed at the RenderTexture that Awake set as the player's target, so
        // video frames appear where photos do.
        AlbumImage.texture = VideoTexture;
        m_VideoPlayer.url = filePath;
        m_VideoPlayer.Play();
    }

    /// <summary>
    /// 加载图像
    /// </summary>
    /// <returns></returns>
    private System.Collections.IEnumerator LoadTexture(string downloadPath)
    {
        // 使用请求对象携带url获取图像
        var request = UnityWebRequestTexture.GetTexture(downloadPath);
        yield return request.SendWebRequest();
        if (request.isDone)
        {
            // 获取用户下载的图像。
            AlbumImage.texture = DownloadHandlerTexture.GetContent(request);
        }
    }

}
