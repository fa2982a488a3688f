/*
 * Collects TCP and UDP ports in a BuilderOptions and packet handlers in one PacketHandlerModule
 * through chainable calls. Build then hands both to a new Server. Every Server built by the same
 * builder shares that module and options instance.
 */
using NetMsgg.Common.Abstractions;
using NetMsgg.Common.DefaultImplementations;

namespace NetMsgg.Sever
{
    public class ServerBuilder
    {
        protected BuilderOptions options;
        protected PacketHandlerModule module = new PacketHandlerModule();

        /// <summary>
        /// The constructor replaces the module created by the field initializer, so handlers are
        /// registered on this new instance.
        /// </summary>
        public ServerBuilder()
        {
            this.module = new PacketHandlerModule();
            this.options = new BuilderOptions();
        }

        internal ServerBuilder UseTcp(int port)
        {
            options.TcpPort = port;
            return this;
        }

        internal ServerBuilder UseUdp(int port)
        {
            options.UdpPort = port;
            return this;
        }

        public ServerBuilder RegisterPacketHandler(IPacketHandler packetHandler)
        {
            module.AddPacketHandler(packetHandler);
            return this;
        }

        /// <summary>
        /// The handler type needs a parameterless constructor, because the module creates it with
        /// Activator.
        /// </summary>
        public ServerBuilder RegisterPacketHandler<TPacketHandler>() where TPacketHandler : IPacketHandler
        {
            module.AddPacketHandler<TPacketHandler>();
            return this;
        }

        internal Server Build()
        {
            return new Server(options, module);
        }
    }
}
