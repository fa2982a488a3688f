/*
 * Compares dotted version strings and reads or bumps the version record kept as JSON in the
 * Resources asset named Version. LoadLocalVersionInfo parses that asset or falls back to built-in
 * defaults. OverWriteLocalVersionInfo loads the record through LoadLocalVersionInfo and increments
 * the third segment of whichever version UseBetaVersion selects. It then writes all the JSON back
 * to Resources/Version.txt under Application.dataPath.
 */
using GameFramework;
using UnityEngine;
using LitJson;
using System;
using System.IO;
using System.Text;

namespace GameMain
{
    public static class VersionUtility
    {
        /// <summary>
        /// 按点分隔的各段比较两个版本字符串（数字段按数值比较）
        /// </summary>
        public static int CompareVersion(string a, string b)
        {
            string[] partsA = a.Split('.');
            string[] partsB = b.Split('.');
            int count = Math.Max(partsA.Length, partsB.Length);
            for (int i = 0; i < count; i++)
            {
                // A missing trailing segment counts as "0", so 1.2 compares equal to 1.2.0.
                string partA = i < partsA.Length ? partsA[i] : "0";
                string partB = i < partsB.Length ? partsB[i] : "0";
                // Integer segments compare by value, so 1.10 is greater than 1.9. If either side
                // is not an integer, the pair falls back to ordinal string order. The sign of the
                // result follows CompareTo.
                int result = int.TryParse(partA, out int numA) && int.TryParse(partB, out int numB) ? numA.CompareTo(numB) : string.CompareOrdinal(partA, partB);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        public static LocalVersionInfo LoadLocalVersionInfo()
        {
            LocalVersionInfo localVersionInfo = new LocalVersionInfo();

            TextAsset localVersion = Resources.Load<TextAsset>("Version");
            // A missing or empty asset yields fixed defaults with the beta version active, instead
            // of an error.
            if (localVersion == null || string.IsNullOrEmpty(localVersion.text))
            {
                // Cannot find versionInfo from local.
                localVersionInfo.UseBetaVersion = true;
                localVersionInfo.BetaVersion = "0.0.100";
                localVersionInfo.OfficialVersion = "1.0.100";
                localVersionInfo.ScratchVersion = "100";
                return localVersionInfo;
            }

            localVersionInfo = JsonMapper.ToObject<LocalVersionInfo>(localVersion.text);
            return localVersionInfo;
        }

        public static void OverWriteLocalVersionInfo()
        {
            var localVersionInfo = LoadLocalVersionInfo();
            string fileLocalPath = Application.dataPath + "/Resources/Version.txt";

            // #见Version文件定义说明
            var versionText = localVersionInfo.UseBetaVersion ? localVersionInfo.BetaVersion : localVersionInfo.OfficialVersion;
            string[] versionParts = versionText.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            // 3.当前旧版本号
            if (versionParts == null || versionParts.Length < 3)
            {
                Debug.Log(string.Format("OverWrite versionInfo failure! {0:HH:mm:ss}", DateTime.Now));
                return;
            }

            int subVersion = 100;
            // A third segment that is not an integer makes TryParse set subVersion to 0, so it
            // becomes 1. A normal case such as 0.0.100 becomes 0.0.101.
            int.TryParse(versionParts[2], out subVersion);
            subVersion++;
            versionParts[2] = $"{subVersion}";

            // #更新localVersion对象
            if (localVersionInfo.UseBetaVersion)
            {
                // 3.1 当前为内测版本，覆盖此版本
                localVersionInfo.BetaVersion = string.Join(".", versionParts);
            }
            else
            {
                // 3.2 当前为正式版本，覆盖此版本
                localVersionInfo.OfficialVersion = string.Join(".", versionParts);
            }

            // #重写本地版本文件
            string newFileContent = JsonMapper.ToJson(localVersionInfo);
            // Only the selected version string changes. The other version, the flag and
            // ScratchVersion are written back as they were loaded.
            File.WriteAllText(fileLocalPath, newFileContent, Encoding.UTF8);

            string newVersion = localVersionInfo.UseBetaVersion ? localVersionInfo.BetaVersion : localVersionInfo.OfficialVersion;
            Debug.Log(string.Format("OverWrite versionInfo success, current version is {0}! {1:HH:mm:ss}", newVersion, DateTime.Now));
        }
    }
}
