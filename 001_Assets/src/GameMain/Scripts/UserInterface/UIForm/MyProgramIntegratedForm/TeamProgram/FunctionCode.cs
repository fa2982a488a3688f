/*
 * Message numbers sent to the programming web page in FunctionReturnData.FuncType; both are plain
 * integer constants.
 */
namespace GameMain
{
    /// <summary>
    /// 发给编程网页的消息编号(FunctionReturnData.FuncType)
    /// </summary>
    public static class FunctionCode
    {
        public const int HideDataToWeb = 1005;     //返回或保存：网页回传积木数据(FuncReturnValue "1"删除积木缓存，"0"保存)
        public const int RequestBlockJson = 1006;  //请求积木Json数据，网页回传后生成舞步文件
    }
}
