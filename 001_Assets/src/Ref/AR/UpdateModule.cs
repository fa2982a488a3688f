/*
 * Starts an installer handed in as a path: on Android it opens an install activity through an
 * Intent that carries the APK path as an extra; on Windows it starts the executable and quits the
 * application. The public methods pass their argument straight to the matching private
 * implementation.
 */
using UnityEngine;

namespace com.zalbevia.f09.update
{
    public class UpdateModule : MonoBehaviour
    {
        private void OpenAndroidInstallPackageImpl(string apk_path)
        {
            // The nested using blocks dispose each Java reference when the call returns, so none
            // outlives the method.
            using (AndroidJavaClass player_cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject current_activity_obj = player_cls.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaClass install_activity_cls = new AndroidJavaClass("com.norbedex.mylibrary.InstallActivity"))
            using (AndroidJavaObject install_activity_ins = new AndroidJavaObject("android.content.Intent", current_activity_obj, install_activity_cls))
            {
                if(install_activity_ins != null)
                {
                    // Call<AndroidJavaObject> is used because putExtra returns the Intent; the
                    // returned wrapper is not kept.
                    install_activity_ins.Call<AndroidJavaObject>("putExtra", "apk_file", apk_path);

                    current_activity_obj.Call("startActivity", install_activity_ins);
                }
                else
                {
                    Debug.Log("Package <InstallActivity.class> not exsits on device.");
                }
            }
        }

        private void OpenWindowsInstallPackageImpl(string exe_path)
        {
            // Application.Quit runs right after the process is started, so the running build exits
            // while the installer continues.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { FileName = exe_path, CreateNoWindow = true });
            Application.Quit();
        }

        public void OpenAndroidInstallPackage(string apk_path)
        {
            OpenAndroidInstallPackageImpl(apk_path);
        }

        public void OpenWindowsInstallPackage(string exe_path)
        {
            OpenWindowsInstallPackageImpl(exe_path);
        }
    }
}
