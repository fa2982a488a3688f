/*
 * Narrows ServerBuilder's fluent calls so they return UwbServerBuilder, letting a chain keep the
 * derived type up to Build, which makes a UwbServer from the collected options and module. The
 * methods hide rather than override, so calls made through a ServerBuilder reference reach the
 * base versions.
 */
using NetMsgg.Common.Abstractions;

namespace NetMsgg.Sever
{
    public class UwbServerBuilder : ServerBuilder
    {
        internal new UwbServerBuilder UseTcp(int port)
        {
            base.UseTcp(port);
            return this;
        }

        internal new UwbServerBuilder UseUdp(int port)
        {
            base.UseUdp(port);
            return this;
        }

        public new UwbServerBuilder RegisterPacketHandler<TPacketHandler>() where TPacketHandler : IPacketHandler
        {
            base.RegisterPacketHandler<TPacketHandler>();
            return this;
        }

        internal new UwbServer Build()
        {
            return new UwbServer(options, module);
        }
    }
}
