/*
 * Event data holding one IPEndPoint, set only in the constructor and exposed read-only as
 * RemoteEndPoint.
 */
using System;

namespace Modbus
{
    public sealed class ModbusTCPUDPClientConnectedEventArgs : EventArgs
    {
        System.Net.IPEndPoint remote_ep;

        public System.Net.IPEndPoint RemoteEndPoint
        {
            get { return remote_ep; }
        }

        public ModbusTCPUDPClientConnectedEventArgs(System.Net.IPEndPoint remote_ep)
        {
            this.remote_ep = remote_ep;
        }
    }
}
