// Stand-in only (no such type in an OPC UA stack): the OPC UA servers that the stack stand-in (UaClientStack.cs)
// reaches, registered in this process by endpoint URL (e.g. "opc.tcp://127.0.0.1:4840/Line") as servers on this
// machine. None by default; a test adds one with its variables and plays the server: it reads the values the client
// wrote and sets the values the client reads. A variable's node id is "ns=2;s=<name>"; a write of a value of another
// type than the variable's is refused with BadTypeMismatch.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UaClientStack
{
    public class SimulatedUaServer
    {
        static readonly List<SimulatedUaServer> _servers = new List<SimulatedUaServer>();

        static readonly Dictionary<BuiltInType, Type> ClrTypes = new Dictionary<BuiltInType, Type>
        {
            { BuiltInType.Boolean, typeof(bool) },
            { BuiltInType.Int32, typeof(int) },
            { BuiltInType.Float, typeof(float) },
            { BuiltInType.Double, typeof(double) },
            { BuiltInType.String, typeof(string) },
        };

        class Variable
        {
            public VariableNode Node;
            public object Value;
        }

        readonly List<Variable> _variables = new List<Variable>();

        SimulatedUaServer(string endpointUrl, string applicationName)
        {
            EndpointUrl = endpointUrl;
            ApplicationName = applicationName;
        }

        public string EndpointUrl { get; }
        public string ApplicationName { get; }

        /// <summary>Adds (or replaces) the server at that endpoint URL.</summary>
        public static SimulatedUaServer Add(string endpointUrl, string applicationName)
        {
            lock (_servers)
            {
                _servers.RemoveAll(s => s.EndpointUrl == endpointUrl);
                var server = new SimulatedUaServer(endpointUrl, applicationName);
                _servers.Add(server);
                return server;
            }
        }

        /// <summary>Adds a variable holding the type's default value (an empty string for String).</summary>
        public void AddVariable(string name, BuiltInType dataType)
        {
            lock (_variables)
            {
                _variables.Add(new Variable
                {
                    Node = new VariableNode { NodeId = "ns=2;s=" + name, BrowseName = name, DataType = dataType },
                    Value = dataType == BuiltInType.String ? string.Empty : Activator.CreateInstance(ClrTypes[dataType])
                });
            }
        }

        /// <summary>The value of the variable of that name, as the server holds it.</summary>
        public object this[string name]
        {
            get { lock (_variables) return _variables.First(v => v.Node.BrowseName == name).Value; }
            set { lock (_variables) _variables.First(v => v.Node.BrowseName == name).Value = value; }
        }

        internal static SimulatedUaServer[] At(string discoveryUrl)
        {
            if (!Uri.TryCreate(discoveryUrl, UriKind.Absolute, out Uri at))
                return Array.Empty<SimulatedUaServer>();
            lock (_servers)
            {
                return _servers.Where(s => Uri.TryCreate(s.EndpointUrl, UriKind.Absolute, out Uri endpoint)
                    && endpoint.Scheme == at.Scheme && endpoint.Host == at.Host && endpoint.Port == at.Port).ToArray();
            }
        }

        internal static SimulatedUaServer Find(string endpointUrl)
        {
            lock (_servers)
                return _servers.FirstOrDefault(s => s.EndpointUrl == endpointUrl);
        }

        internal VariableNode[] Browse()
        {
            lock (_variables)
                return _variables.Select(v => v.Node).ToArray();
        }

        internal DataValue Read(string nodeId)
        {
            lock (_variables)
            {
                Variable variable = _variables.FirstOrDefault(v => v.Node.NodeId == nodeId);
                if (variable == null)
                    return new DataValue { StatusCode = StatusCode.BadNodeIdUnknown };
                return new DataValue { Value = variable.Value, StatusCode = StatusCode.Good };
            }
        }

        internal StatusCode Write(string nodeId, object value)
        {
            lock (_variables)
            {
                Variable variable = _variables.FirstOrDefault(v => v.Node.NodeId == nodeId);
                if (variable == null)
                    return StatusCode.BadNodeIdUnknown;
                if (value == null || value.GetType() != ClrTypes[variable.Node.DataType])
                    return StatusCode.BadTypeMismatch;
                variable.Value = value;
                return StatusCode.Good;
            }
        }
    }
}
