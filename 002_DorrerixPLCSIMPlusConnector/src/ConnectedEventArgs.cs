using System;

namespace Dorrerix.PLCSIMPlusConnector
{
    /// <summary>
    /// Raised through PlcSimConnector.ConnectedChanged with the new connection state.
    /// </summary>
    public class ConnectedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}
