using System;

namespace GameMain
{
    /// <summary>
    /// 回传给Scratch网页的数据
    /// </summary>
    [Serializable]
    public struct FunctionReturnData
    {
        public int ClassType;           //类别
        public int FuncType;            //功能(积木块编号)
        public int EmbedId;             //嵌入式命令id
        public string FuncReturnValue;  //返回值
        public string BlockJsonData;    //积木Json
        public string Language;         //语言
        public string WebPageScale;     //网页缩放比例
    }
}
