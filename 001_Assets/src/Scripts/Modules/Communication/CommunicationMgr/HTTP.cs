/*
 * Builds URLs for the LAN battle server from LANServerIP and LANServerPort, and for a plane's
 * photo and video album on port 8090. Also runs GET requests as coroutines.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace CommunicationMgr
{
    /// <summary>
    /// HTTP地址: 局域网对战服务器和飞机相册
    /// </summary>
    public static class HTTP
    {
        /// <summary> 局域网对战服务器IP(由服务器的UDP广播得到) </summary>
        public static string LANServerIP { get; set; } = "";
        /// <summary> 局域网对战服务器端口 </summary>
        public static int LANServerPort { get; set; } = 8281;
        /// <summary> 飞机相册服务端口 </summary>
        private const int AlbumPort = 8090;

        /// <summary>
        /// Read on every call, so changing the IP or port affects every URL built afterwards; while
        /// LANServerIP is still empty, the host part of each server URL is blank.
        /// </summary>
        private static string LANServerAddress => $"http://{LANServerIP}:{LANServerPort}";

        public static string GetRoomList() => $"{LANServerAddress}/room/list";

        public static string GetEditRoom() => $"{LANServerAddress}/room/edit";

        public static string GetRoomAdjust() => $"{LANServerAddress}/room/adjust";

        public static string GetAddPlayerInfo() => $"{LANServerAddress}/player/add";

        public static string GetEditDroneInfo() => $"{LANServerAddress}/drone/edit";

        public static string GetHandleAttack() => $"{LANServerAddress}/battle/attack";

        /// <param name="gameOver">是否游戏结束</param>
        public static string GetSaveGameData(bool gameOver) => $"{LANServerAddress}/game/save?over={(gameOver ? 1 : 0)}";

        /// <summary>
        /// Album URLs take the plane's ip on each call rather than using the LAN server address.
        /// </summary>
        public static string PictureJsonAdress(string ip) => $"http://{ip}:{AlbumPort}/photo/list";

        public static string VideoJsonAdress(string ip) => $"http://{ip}:{AlbumPort}/video/list";

        /// <summary>
        /// The name is escaped and null becomes empty, so a name containing a space is sent with
        /// %20.
        /// </summary>
        public static string DeletePictureAddress(string ip, string name) => $"http://{ip}:{AlbumPort}/photo/delete?name={Uri.EscapeDataString(name ?? "")}";

        public static string DeleteVideoAddress(string ip, string name) => $"http://{ip}:{AlbumPort}/video/delete?name={Uri.EscapeDataString(name ?? "")}";

        /// <summary> GET请求,成功后回调返回的文本 </summary>
        public static IEnumerator GetHttpJson(string url, Action<string> callback)
        {
            // Must run as a coroutine. On failure it logs and never calls the callback, and the
            // request is disposed when the using block ends.
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"请求{url}失败: {request.error}");
                    yield break;
                }
                // The callback runs inside the using block, while downloadHandler is still valid.
                callback?.Invoke(request.downloadHandler.text);
            }
        }

        public static string GetCreateRoom() => $"{LANServerAddress}/room/create";

        public static string GetStartGame() => $"{LANServerAddress}/game/start";
    }
}
