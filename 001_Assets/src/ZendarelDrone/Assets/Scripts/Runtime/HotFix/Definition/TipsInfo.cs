/*
 * Builds TipsInfo values from the DRTipsInfo data table, either for one tips ID or by scanning
 * every row whose LevelId text matches a level. The level scan sends each matching row to a shared
 * helper. That helper appends the row's '&'-separated picture names and localized prompts to two
 * lists, and the first matching row's ID becomes the tips ID. The lists are then reversed, and the
 * tip and button types are read from the row with that ID. Any cell that is null, empty or "0" is
 * treated as having no value.
 */
using System;
using System.Collections.Generic;
using GameMain;
using UnityEngine;

namespace LevelProgramming {
    public struct TipsInfo {
        public int Id;
        public TipsType TipsType;
        public int[] LevelId;
        public ButtonType ButtonType;
        public string[] PictureNames;
        public string[] Prompts;

        /// <summary>
        /// On a missing row this logs and returns a default struct with Id 0 and null arrays.
        /// Picture names are split on '&amp;' as stored; prompts are first resolved through
        /// Localization and then split, with empty pieces dropped, so "a&amp;&amp;b" gives
        /// ["a","b"].
        /// </summary>
        public static TipsInfo GetTipsInfoByTipsId(int tipsId) {
            var tipsInfo = new TipsInfo();
            var tempDRTipsInfo = GameEntry.DataTable.GetDataTable<DRTipsInfo>().GetDataRow(tipsId);
            if (tempDRTipsInfo == null) {
                Debug.LogErrorFormat(string.Format("TipsInfo表格内不存在编号为{0}的数据!", tipsId));
                return tipsInfo;
            }

            tipsInfo.Id = tipsId;
            tipsInfo.TipsType = (TipsType)tempDRTipsInfo.TipsType;
            // LevelId is not filled by either factory method.
            tipsInfo.LevelId = null;
            tipsInfo.ButtonType = (ButtonType)tempDRTipsInfo.BtnType;
            var pictureNames = UnvalidString(tempDRTipsInfo.PictureNames) ? null : tempDRTipsInfo.PictureNames.Split("&".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
            tipsInfo.PictureNames = pictureNames;
            var tempPrompts = GameEntry.Localization.GetString(tempDRTipsInfo.Prompts);
            var prompts = UnvalidString(tempPrompts) ? null : tempPrompts.Split("&".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
            tipsInfo.Prompts = prompts;
            return tipsInfo;
        }

        /// <summary>
        /// tipsId starts at 0 so that the first matching row sets it. If no row matches, the row
        /// lookup below uses ID 0.
        /// </summary>
        public static TipsInfo GetTipsInfoByLevelId(int currentlevelId) {
            var tipsId = 0;
            var tipsInfo = new TipsInfo();
            List<string> pictureNames = new List<string>();
            List<string> prompts = new List<string>();
            GetPictureNamesAndPromptsFromAllDataRows(ref tipsId,currentlevelId,pictureNames,prompts);
            var tempDrTipsInfo = GameEntry.DataTable.GetDataTable<DRTipsInfo>().GetDataRow(tipsId);
            if (tempDrTipsInfo == null) {
                Debug.LogErrorFormat(string.Format("TipsInfo表格内不存在编号为{0}的数据!", tipsId));
                return tipsInfo;
            }
            tipsInfo.TipsType = (TipsType)tempDrTipsInfo.TipsType;
            tipsInfo.LevelId = null;
            tipsInfo.ButtonType = (ButtonType)tempDrTipsInfo.BtnType;
            // Empty lists become null, the same as missing data in GetTipsInfoByTipsId.
            tipsInfo.PictureNames = pictureNames.Count <= 0 ? null : pictureNames.ToArray();
            tipsInfo.Prompts = prompts.Count <= 0 ? null : prompts.ToArray();
            return tipsInfo;
        }

        /// <summary>
        /// Null, empty and the literal "0" all count as no value, for LevelId, picture names and
        /// localized prompts alike.
        /// </summary>
        private static bool UnvalidString(string value) {
            return string.IsNullOrEmpty(value) || value.Equals("0");
        }
        
        private static void GetPictureNamesAndPromptsFromAllDataRows(ref int tipsId, int currentLevelId, List<string> pictureNames,
                                                                      List<string> prompts) {
             // '&' separates entries in a LevelId cell, and '-' marks a range inside an entry, as
             // in "1003-1007&1010-1012".
             var separator = new string[] { "&","-" };
             var tipsInfos = GameEntry.DataTable.GetDataTable<DRTipsInfo>().GetAllDataRows();
             for (var i = 0;i<tipsInfos.Length;i++) {
                 if (UnvalidString(tipsInfos[i].LevelId)) {
                     continue;
                 }
                 var levelIds = tipsInfos[i].LevelId;
                 #region 分割字符串
                 // The first test is a substring match of the level number anywhere in the cell
                 // text, so a cell that names the level directly is accepted without being parsed.
                 if (levelIds.Contains(string.Format("{0}", currentLevelId))) {
                     UpdatePictureNamesAndPrompts(ref tipsId, tipsInfos[i], pictureNames, prompts);
                 }
                 else if (levelIds.Contains(separator[0])) {
                     var tempArray = levelIds.Split(separator[0].ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
                     for (var j = 0; j < tempArray.Length; j++) {
                         if (!tempArray[j].Contains(separator[1])) {
                             continue;
                         }

                         UpdatePictureNamesAndPrompts(tempArray[j].Split(separator[1].ToCharArray(),StringSplitOptions.RemoveEmptyEntries), ref tipsId,
                                                      currentLevelId, tipsInfos[i], pictureNames, prompts);
                     }
                 }
                 else if (levelIds.Contains(separator[1])) {
                     // A cell holding one range with no '&'.
                     UpdatePictureNamesAndPrompts(levelIds.Split(separator[1].ToCharArray(),StringSplitOptions.RemoveEmptyEntries), ref tipsId, currentLevelId,
                                                  tipsInfos[i], pictureNames, prompts);
                 }
                 else if (int.Parse(levelIds) == currentLevelId) {
                     UpdatePictureNamesAndPrompts(ref tipsId, tipsInfos[i], pictureNames, prompts);
                 }
                 #endregion
             }
             //Prompts列表需要反向以排列提示显示顺序是 章节提示->关卡提示
             pictureNames.Reverse();
             prompts.Reverse();
        }

        /// <summary>
        /// Expects at least two range parts; int.Parse throws on non-numeric parts, and indexing
        /// fails if there are fewer than two.
        /// </summary>
        private static void UpdatePictureNamesAndPrompts(string[] tempArray, ref int tipsId, int currentLevelId, DRTipsInfo dRTipsInfo, List<string> pictureNames, List<string> prompts) {
            var firstValue = int.Parse(tempArray[0]);
            var lastValue = int.Parse(tempArray[1]);
            //范围内章节错误不匹配
            if (firstValue / 1000 != lastValue / 1000) {
                return;
            }

            //轮询范围内数值是否与当前章节关号匹配
            for (int i = lastValue - firstValue, j = 1; j < i; j++) {
                if (firstValue + j != currentLevelId) {
                    continue;
                }

                UpdatePictureNamesAndPrompts(ref tipsId, dRTipsInfo, pictureNames, prompts);
                return;
            }
        }

        /// <summary>
        /// Only the first call changes tipsId, because later calls see a non-zero value. Every
        /// matching row still appends its content.
        /// </summary>
        private static void UpdatePictureNamesAndPrompts(ref int tipsId,DRTipsInfo dRTipsInfo, List<string> pictureNames, List<string> prompts) {
            if (tipsId == 0) {
                #region 关于章提示编号Id的假设
                //假定进入该章节第一次的Id为主Id
                tipsId = dRTipsInfo.Id;
                #endregion
            }
            var tempDictureNames = UnvalidString(dRTipsInfo.PictureNames)
                ? null
                : dRTipsInfo.PictureNames.Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var tempPrompts = GameEntry.Localization.GetString(dRTipsInfo.Prompts);
            var tempPrompt = UnvalidString(tempPrompts)? null : tempPrompts.Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // Rows without pictures or prompts add nothing, so the two lists can end up with
            // different lengths.
            if (tempDictureNames != null) {
                pictureNames.AddRange(tempDictureNames);
            }
            if (tempPrompt != null) {
                prompts.AddRange(tempPrompt);
            }
        }
    }
}
