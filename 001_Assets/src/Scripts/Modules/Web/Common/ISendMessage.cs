namespace NetMsgg.Common
{
    /// <summary>
    /// 自己组包的发送消息
    /// </summary>
    public interface ISendMessage
    {
        byte[] ToBytes();
    }
}
