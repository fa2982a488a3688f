/*
 * Serializes a FunctionReturnData to JSON with LitJson and posts the text to the web view through
 * GameEntry.WebView.
 */
using UnityEngine;
using LitJson;

namespace GameMain
{
    public static class ProgrammingUtility
    {
        public static void SendWebMessage(FunctionReturnData functionReturnData)
        {
            var funcData = JsonMapper.ToJson(functionReturnData);
            GameEntry.WebView.WebViewPostMessage(funcData);
        }
    }
}
