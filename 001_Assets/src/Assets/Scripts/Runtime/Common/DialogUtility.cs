/*
 * Opens native Windows file and folder pickers through P/Invoke and returns what the user chose: a
 * picture file's bytes, a log file's path, one or several file paths, or a folder path.
 * OpenPictureDialog and OpenLogDialog check the start folder and the platform, then hand off to
 * SingleSelectOnWindows. Each selection method fills an OpenFileName or OpenDialogDir object,
 * passes it to a WindowDll import, and reads the result back out of the buffer it carries. On a
 * missing start folder, a cancelled dialog or a non-Windows platform, the picture and log entry
 * points return null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace GameMain
{
    /// <summary>
    /// 对话框工具类
    /// </summary>
    public static class DialogUtility
    {
        /// <summary>
        /// 打开图片单选框
        /// </summary>
        public static byte[] OpenPictureDialog(string folderPath)
        {
            // Stays null on every path except a successful Windows read, so the default branch
            // also returns null.
            byte[] data = null;
            // A missing start folder ends the call before any dialog opens.
            if(!System.IO.Directory.Exists(folderPath)) { return null; }
            string dataPath; // 目标文件路径

            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    // The filter holds a display text and a pattern separated by '\0', which is
                    // the pair format GetOpenFileName reads.
                    dataPath = SingleSelectOnWindows(folderPath, "选择图片", "图片 (.jpg)\0*.jpg");
                    // Null covers both a cancelled dialog and a chosen path that no longer exists
                    // when checked.
                    if (string.IsNullOrEmpty(dataPath) || !System.IO.File.Exists(dataPath)) { return null; }
                    using (System.IO.FileStream fileStream = new System.IO.FileStream(dataPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        // The array is sized from the file length and filled by a single Read
                        // call; a 2 MB picture gives a 2,097,152-byte array.
                        data = new byte[fileStream.Length];
                        fileStream.Read(data, 0, data.Length);
                    }
                    return data;
                default:
                    return data;
            }
        }

        /// <summary>
        /// 打开日志单选框
        /// </summary>
        public static string OpenLogDialog(string folderPath)
        {
            // Uses the same start-folder check as OpenPictureDialog, but only the chosen path is
            // returned, and its existence is not checked.
            if (!System.IO.Directory.Exists(folderPath)) { return null; }
            string dataPath; // 目标文件路径
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    dataPath = SingleSelectOnWindows(folderPath, "选择日志", "日志 (.bin)\0*.bin");
                    return dataPath;
                default:
                    // Non-Windows platforms get null without a dialog being shown.
                    return null;
            }
        }

        /// <summary>
        /// Shows a single-file open dialog rooted at folderPath and returns the full chosen path,
        /// or null when GetOpenFileName returns false, such as when the user cancels.
        /// </summary>
        public static string SingleSelectOnWindows(string folderPath, string title, string filter)
        {
            OpenFileName openFileName = new OpenFileName();
            // structSize must be set to the marshalled size before the call, because the native
            // side reads it to know which structure layout it received.
            openFileName.structSize = Marshal.SizeOf(openFileName);
            openFileName.filter = filter;
            // A 2048-char string is copied into a native BSTR that the dialog writes the chosen
            // path into; maxFile gives the dialog that same 2048-char capacity.
            string fileStr = new string(new char[2048]);
            openFileName.file = Marshal.StringToBSTR(fileStr);
            openFileName.maxFile = fileStr.Length;
            openFileName.fileTitle = new string(new char[64]);
            openFileName.maxFileTitle = openFileName.fileTitle.Length;
            // Forward slashes become backslashes before the path reaches the native dialog, e.g.
            // C:/Game/Pics becomes C:\Game\Pics.
            openFileName.initialDir = folderPath.Replace('/','\\');
            openFileName.title = title;
            // Four flag bits are combined by OR; the multi-select method uses the same set plus
            // 0x00000200.
            openFileName.flags = 0x00080000 | 0x00000008 | 0x00001000 | 0x00000800;

            bool bResult = WindowDll.GetOpenFileName(openFileName);
            if(bResult)
            {
                // Reads the path back from the native buffer up to its first terminator.
                return Marshal.PtrToStringAuto(openFileName.file);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 多选文件框
        /// </summary>
        public static string[] MultiSelectOnWindows(string folderPath, string title, string filter)
        {
            OpenFileName openFileName = new OpenFileName();
            openFileName.structSize = Marshal.SizeOf(openFileName);
            openFileName.filter = filter;
            // Capacity in characters; the byte size below scales it by the platform char size,
            // e.g. 2048 chars × 2 bytes = 4096 bytes.
            short cbBuffer = 1024 * 2;
            int strLengthInBytes = cbBuffer * Marshal.SystemDefaultCharSize;
            // This buffer is raw unmanaged memory from AllocHGlobal, so each exit path below frees
            // it with FreeHGlobal.
            openFileName.file = Marshal.AllocHGlobal(strLengthInBytes);;
            openFileName.maxFile = cbBuffer;
            openFileName.fileTitle = new string(new char[64]);
            openFileName.maxFileTitle = openFileName.fileTitle.Length;
            openFileName.initialDir = folderPath.Replace('/', '\\');
            openFileName.title = title;
            openFileName.flags = 0x00080000 | 0x00000008 | 0x00001000 | 0x00000200 | 0x00000800;

            // Zeroing every byte ensures that the reader finds an empty string after the last name
            // the dialog writes, which ends the parsing loop below.
            for (int i = 0; i < strLengthInBytes; ++i)
            {
                Marshal.WriteByte(openFileName.file, i, 0);
            }

            bool bResult = WindowDll.GetOpenFileName(openFileName);
            if (bResult)
            {
                List<string> paths = new List<string>();
                IntPtr pathInfoPtr = openFileName.file;
                // The address is tracked as a long so it can be advanced by byte counts and cast
                // back to IntPtr.
                long nFileOffset = (long)openFileName.file;

                string fPath = Marshal.PtrToStringAuto(pathInfoPtr);
                // The buffer is read as consecutive null-terminated strings until an empty one;
                // e.g. "C:\dir\0a.jpg\0b.jpg\0\0" yields C:\dir, a.jpg and b.jpg.
                while (fPath.Length > 0)
                {
                    paths.Add(fPath);
                    // Skips the string and its terminator: with 2-byte chars, "a.jpg" advances 5 ×
                    // 2 + 2 = 12 bytes.
                    nFileOffset += fPath.Length * Marshal.SystemDefaultCharSize + Marshal.SystemDefaultCharSize;
                    pathInfoPtr = (IntPtr)nFileOffset;

                    fPath = Marshal.PtrToStringAuto(pathInfoPtr);
                }

                // A single entry is a complete path written by the dialog, so it is returned
                // unchanged.
                if(paths.Count == 1)
                {
                    Marshal.FreeHGlobal(openFileName.file);
                    return paths.ToArray();
                }

                // With several entries, the first is the directory and the rest are file names, so
                // each result joins them (C:\dir plus a.jpg gives C:\dir\a.jpg) and the directory
                // itself is left out.
                string[] result = new string[paths.Count - 1];
                for(int i = 0; i < result.Length; ++i)
                {
                    result[i] = paths[0] + "\\" + paths[i + 1];
                }
                Marshal.FreeHGlobal(openFileName.file);
                return result;
            }
            else
            {
                Marshal.FreeHGlobal(openFileName.file);
                return null;
            }
        }

        /// <summary>
        /// 选择文件夹框
        /// </summary>
        /// <param name="title">打开文件夹框的标题</param>
        /// <returns>返回所选择的文件夹目录</returns>
        public static string OpenFolderDialogOnWindows(string title)
        {
            try
            {
                // SHBrowseForFolder shows the folder picker and returns a pointer to the chosen
                // item, which SHGetPathFromIDList then turns into a path string.
                IntPtr pathPtr = WindowDll.SHBrowseForFolder(new OpenDialogDir
                {
                    pszDisplayName = new string(new char[2048]),  // 存放目录路径缓冲区
                    lpszTitle = title,              // 标题
                    ulFlags = 0x00000040      // 新的样式
                });
                // The path is written into this 2048-char array, and the string is then cut at the
                // first '\0' to drop the unused tail.
                char[] charArr = new char[2048];
                for (int i = 0; i < charArr.Length; i++)
                {
                    charArr[i] = '\0';
                }
                WindowDll.SHGetPathFromIDList(pathPtr, charArr);
                string picPath = new string(charArr);
                picPath = picPath.Substring(0, picPath.IndexOf('\0'));
                return picPath;
            }
            catch (Exception ex)
            {
                // Any exception, including one from Substring when no '\0' is present, is logged
                // and turned into a null result.
                Debug.LogError(string.Format("调用WindowsExploer并返回所选文件夹路径出现异常,{0}",ex));
                return null;
            }
        }

        /// <summary>
        /// Returns null for every call.
        /// </summary>
        private static string OpenDialogOnAndroid() { return null; }

        #region WindowsAPi

        /// <summary>
        /// Sequential layout with CharSet.Auto makes the field order and string encoding match the
        /// native open-file structure, so fields must not be reordered, added or removed. Because
        /// it is a class, it is passed by reference, and the dialog's writes to it are visible
        /// after the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class OpenFileName
        {
            public int structSize = 0;
            public IntPtr dlgOwner = IntPtr.Zero;
            public IntPtr instance = IntPtr.Zero;
            public String filter = null;
            public String customFilter = null;
            public int maxCustFilter = 0;
            public int filterIndex = 0;
            public IntPtr file = IntPtr.Zero;
            public int maxFile = 0;
            public String fileTitle = null;
            public int maxFileTitle = 0;
            public String initialDir = null;
            public String title = null;
            public int flags = 0;
            public short fileOffset = 0;
            public short fileExtension = 0;
            public String defExt = null;
            public IntPtr custData;
            public IntPtr hook;
            public String templateName = null;
            public IntPtr reservedPtr;
            public int reservedInt;
            public int flagsEx;
            public OpenFileName()
            {

            }
        }

        /// <summary>
        /// Argument for SHBrowseForFolder, under the same sequential-layout rule;
        /// OpenFolderDialogOnWindows sets only the display-name buffer, the title and the flags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class OpenDialogDir
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public String pszDisplayName;       // 存放目录路径缓冲区        
            public String lpszTitle;            // 标题
            public UInt32 ulFlags;              // 类型
            public IntPtr lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        /// <summary>
        /// P/Invoke entry points into the Windows common-dialog and shell libraries; CharSet.Auto
        /// selects the wide-character versions on Windows, matching the structures above.
        /// </summary>
        public class WindowDll
        {
            [DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Auto)]
            public static extern bool GetOpenFileName([In, Out] OpenFileName ofn);

            [DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Auto)]
            public static extern bool GetSaveFileName([In, Out] OpenFileName ofn);

            [DllImport("shell32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Auto)]
            public static extern IntPtr SHBrowseForFolder([In, Out] OpenDialogDir ofn);

            /// <summary>
            /// Fills fileName with the file-system path for the item pointer returned by
            /// SHBrowseForFolder.
            /// </summary>
            [DllImport("shell32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Auto)]
            public static extern bool SHGetPathFromIDList([In] IntPtr pidl, [In, Out] char[] fileName);
        }
        #endregion
    }
}
