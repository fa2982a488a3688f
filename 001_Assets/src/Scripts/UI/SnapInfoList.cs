namespace GameMain
{
    /// <summary>
    /// 飞机相册列表(一页)
    /// </summary>
    public class SnapInfoList
    {
        public SnapInfo[] snaplist;
    }
}
