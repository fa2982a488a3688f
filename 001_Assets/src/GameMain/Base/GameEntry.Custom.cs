/*
 * Fills the custom component properties through partial methods implemented in their own files,
 * and shuts down the three components that have a shutdown step.
 */
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 游戏入口：自定义组件。每个组件的属性与初始化写在 CustomComponents 目录下各自的分部文件中。
    /// </summary>
    public partial class GameEntry : MonoBehaviour
    {
        private static void InitCustomComponents()
        {
            // Called from Start after the built-in components. HTTP is initialized before external
            // data, which is initialized before chapter info.
            InitDroneMgr();
            InitShowMessageMgr();
            InitHttp();
            InitExternalData();
            InitRoom();
            InitStationModule();
            InitChapterInfo();
            InitWebView();
            InitCameraManager();
        }

        private static void ShutdownCustomComponents()
        {
            // Shutdown runs in the reverse of the order in which chapter info, external data and
            // HTTP were initialized.
            ShutdownChapterInfo();
            ShutdownExternalData();
            ShutdownHttp();
        }

        static partial void InitDroneMgr();
        static partial void InitShowMessageMgr();
        static partial void InitHttp();
        static partial void InitExternalData();
        static partial void InitRoom();
        static partial void InitStationModule();
        static partial void InitChapterInfo();
        static partial void InitWebView();
        static partial void InitCameraManager();

        static partial void ShutdownHttp();
        static partial void ShutdownExternalData();
        static partial void ShutdownChapterInfo();
    }
}
