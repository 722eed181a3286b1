using Grpc.Core;

namespace FactoryIO.RPC.OpcClient
{
    /// <summary>
    /// Client of the OPC client host's service, named at the top of its namespace.
    /// </summary>
    public class OpcClientClient : OpcClient.OpcClientClient
    {
        public OpcClientClient(ChannelBase channel)
            : base(channel)
        {
        }
    }
}
