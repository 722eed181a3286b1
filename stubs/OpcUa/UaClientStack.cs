// Stand-in for the OPC UA client stack that UAClient is written for: discovery of the servers at a discovery URL,
// sessions opened at a server's endpoint URL with the client's settings and closed again, browsing the server's
// variables, and reading and writing their values. No network is reached: the servers are the simulated ones
// registered in this process by endpoint URL (SimulatedUaServer.cs); a URL where none is registered is refused with
// a UaException.
using System;
using System.Linq;

namespace UaClientStack
{
    /// <summary>The built-in data types of the variables.</summary>
    public enum BuiltInType
    {
        Boolean,
        Int32,
        Float,
        Double,
        String
    }

    public enum StatusCode
    {
        Good,
        BadNodeIdUnknown,
        BadTypeMismatch
    }

    public class UaException : Exception
    {
        public UaException(string message) : base(message)
        {
        }
    }

    /// <summary>One server found by discovery.</summary>
    public class ServerDescription
    {
        public string ApplicationName { get; set; }
        public string EndpointUrl { get; set; }
    }

    /// <summary>One variable of a server, as browsing lists it.</summary>
    public class VariableNode
    {
        public string NodeId { get; set; }
        public string BrowseName { get; set; }
        public BuiltInType DataType { get; set; }
    }

    public class DataValue
    {
        public object Value { get; set; }
        public StatusCode StatusCode { get; set; }
    }

    public static class DiscoveryClient
    {
        /// <summary>The servers whose endpoint has the discovery URL's scheme, host and port.</summary>
        public static ServerDescription[] FindServers(string discoveryUrl)
        {
            SimulatedUaServer[] servers = SimulatedUaServer.At(discoveryUrl);
            if (servers.Length == 0)
                throw new UaException($"BadNotConnected: no OPC UA server answers at '{discoveryUrl}'");
            return servers.Select(s => new ServerDescription { ApplicationName = s.ApplicationName, EndpointUrl = s.EndpointUrl }).ToArray();
        }
    }

    /// <summary>
    /// The client's settings for a session: the names, the timeouts (milliseconds), the user identity (anonymous when
    /// the user name is empty) and the certificate store folders. The simulated servers answer at once and accept
    /// every identity and certificate, so these are kept only.
    /// </summary>
    public class SessionSettings
    {
        public string ApplicationName { get; set; }
        public string SessionName { get; set; }
        public int SessionTimeout { get; set; }
        public int OperationTimeout { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string OwnCertificateStore { get; set; }
        public string RejectedCertificateStore { get; set; }
        public string TrustedIssuerStore { get; set; }
        public string TrustedPeerStore { get; set; }
    }

    public class Session
    {
        SimulatedUaServer _server;

        Session(SimulatedUaServer server, SessionSettings settings)
        {
            _server = server;
            Settings = settings;
        }

        public SessionSettings Settings { get; }

        public static Session Open(string endpointUrl, SessionSettings settings)
        {
            SimulatedUaServer server = SimulatedUaServer.Find(endpointUrl);
            if (server == null)
                throw new UaException($"BadNotConnected: no OPC UA server at endpoint '{endpointUrl}'");
            return new Session(server, settings);
        }

        /// <summary>Every variable of the server.</summary>
        public VariableNode[] Browse() => Server.Browse();

        public DataValue[] Read(string[] nodeIds) => nodeIds.Select(id => Server.Read(id)).ToArray();

        public StatusCode[] Write(string[] nodeIds, object[] values) => nodeIds.Select((id, i) => Server.Write(id, values[i])).ToArray();

        public void Close()
        {
            _server = null;
        }

        SimulatedUaServer Server => _server ?? throw new UaException("BadSessionClosed");
    }
}
