/// <summary>
/// Plain holder for a packet buffer size and TCP and UDP port numbers.
/// </summary>
public class BuilderOptions {
    public int PacketSizeBuffer;
    public int TcpPort;
    public int UdpPort;
}
