// Stand-in for the Modbus .NET library's TCP slave (server): listens on a TCP port and serves its data stores to any
// Modbus TCP client, function codes 1, 2, 3, 4, 5, 6, 15 and 16, with exception replies for unknown functions,
// addresses past the table and bad quantities. A request goes to the data store of its unit id; unit 0 and 255 (the
// "this device" ids of Modbus TCP) go to the first store when no store has that id.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Modbus
{
    public sealed class ModbusSlaveTCP
    {
        readonly IPAddress _localAddress;
        readonly int _port;
        readonly object _lock = new object();
        readonly List<TcpClient> _clients = new List<TcpClient>();
        TcpListener _listener;

        public ModbusSlaveTCP(Datastore[] datastores, int port)
            : this(datastores, IPAddress.Any, port)
        {
        }

        public ModbusSlaveTCP(Datastore[] datastores, IPAddress localAddress, int port)
        {
            ModbusDB = datastores ?? throw new ArgumentNullException(nameof(datastores));
            _localAddress = localAddress ?? IPAddress.Any;
            _port = port;
        }

        public Datastore[] ModbusDB { get; }

        /// <summary>Binds the port (throws when it cannot) and starts accepting clients on a background thread.</summary>
        public void StartListen()
        {
            lock (_lock)
            {
                if (_listener != null) return;

                var listener = new TcpListener(_localAddress, _port);
                listener.Start();
                _listener = listener;

                var thread = new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "Modbus TCP slave" };
                thread.Start();
            }
        }

        /// <summary>Stops listening and closes every client connection.</summary>
        public void StopListen()
        {
            lock (_lock)
            {
                _listener?.Stop();
                _listener = null;

                foreach (TcpClient client in _clients)
                    client.Close();
                _clients.Clear();
            }
        }

        void AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;                             // stopped
                }

                lock (_lock)
                {
                    if (_listener != listener)
                    {
                        client.Close();
                        return;
                    }
                    _clients.Add(client);
                }

                client.NoDelay = true;
                var thread = new Thread(() => Serve(client)) { IsBackground = true, Name = "Modbus TCP slave client" };
                thread.Start();
            }
        }

        void Serve(TcpClient client)
        {
            var request = new byte[ModbusProtocol.MaxFrame];
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    int length = ModbusProtocol.ReadFrame(stream, request);
                    if (length == 0) break;

                    // A protocol id other than 0 is not Modbus: no reply.
                    if (ModbusProtocol.GetUShort(request, 2) != 0) continue;

                    byte[] response = Process(request, length);
                    stream.Write(response, 0, response.Length);
                }
            }
            catch (Exception)
            {
                // Connection lost, closed by StopListen or a broken frame: drop this client.
            }
            finally
            {
                lock (_lock)
                {
                    _clients.Remove(client);
                }
                client.Close();
            }
        }

        Datastore FindDatastore(byte unitId)
        {
            foreach (Datastore datastore in ModbusDB)
                if (datastore != null && datastore.UnitID == unitId) return datastore;

            if ((unitId == 0 || unitId == 255) && ModbusDB.Length > 0) return ModbusDB[0];
            return null;
        }

        /// <summary>Answers one request frame (MBAP header + PDU) with a response frame.</summary>
        byte[] Process(byte[] request, int length)
        {
            byte unitId = request[6];
            byte function = request[7];
            int dataLength = length - 8;                // PDU bytes after the function code

            var pdu = new byte[ModbusProtocol.MaxFrame - 7];
            int pduLength;

            Datastore datastore = FindDatastore(unitId);
            if (datastore == null)
                pduLength = Fail(pdu, function, ModbusProtocol.GatewayTargetFailed);
            else
                pduLength = Execute(datastore, function, request, dataLength, pdu);

            var response = new byte[7 + pduLength];
            response[0] = request[0];                   // transaction id
            response[1] = request[1];
            ModbusProtocol.PutUShort(response, 4, pduLength + 1);
            response[6] = unitId;
            Array.Copy(pdu, 0, response, 7, pduLength);
            return response;
        }

        static int Fail(byte[] pdu, byte function, byte code)
        {
            pdu[0] = (byte)(function | 0x80);
            pdu[1] = code;
            return 2;
        }

        static int Execute(Datastore datastore, byte function, byte[] request, int dataLength, byte[] pdu)
        {
            const int data = 8;                         // first byte after the function code
            pdu[0] = function;

            switch (function)
            {
                case ModbusProtocol.ReadCoils:
                case ModbusProtocol.ReadDiscreteInputs:
                {
                    if (dataLength != 4) return Fail(pdu, function, ModbusProtocol.IllegalDataValue);
                    int start = ModbusProtocol.GetUShort(request, data);
                    int count = ModbusProtocol.GetUShort(request, data + 2);
                    if (count < 1 || count > ModbusProtocol.MaxReadBits) return Fail(pdu, function, ModbusProtocol.IllegalDataValue);
                    if (start + count > 65536) return Fail(pdu, function, ModbusProtocol.IllegalDataAddress);

                    bool[] table = function == ModbusProtocol.ReadCoils ? datastore.Coils : datastore.DiscreteInputs;
                    pdu[1] = (byte)((count + 7) / 8);
                    ModbusProtocol.PackBits(table, start, count, pdu, 2);
                    return 2 + pdu[1];
                }

                case ModbusProtocol.ReadHoldingRegisters:
                case ModbusProtocol.ReadInputRegisters:
                {
                    if (dataLength != 4) return Fail(pdu, function, ModbusProtocol.IllegalDataValue);
                    int start = ModbusProtocol.GetUShort(request, data);
                    int count = ModbusProtocol.GetUShort(request, data + 2);
                    if (count < 1 || count > ModbusProtocol.MaxReadRegisters) return Fail(pdu, function, ModbusProtocol.IllegalDataValue);
                    if (start + count > 65536) return Fail(pdu, function, ModbusProtocol.IllegalDataAddress);

                    ushort[] table = function == ModbusProtocol.ReadHoldingRegisters ? datastore.HoldingRegisters : datastore.InputRegisters;
                    pdu[1] = (byte)(count * 2);
                    for (int i = 0; i < count; i++)
                        ModbusProtocol.PutUShort(pdu, 2 + i * 2, table[start + i]);
                    return 2 + pdu[1];
                }

                case ModbusProtocol.WriteSingleCoil:
                {
                    if (dataLength != 4) return Fail(pdu, function, ModbusProtocol.IllegalDataValue);
                    int address = ModbusProtocol.GetUShort(request, data);
                    int value = ModbusProtocol.GetUShort(request, data + 2);
                    if (value != 0x0000 && value != 0xFF00) return Fail(pdu, function, ModbusProtocol.IllegalDataValue);

                    datastore.Coils[address] = value == 0xFF00;
                    Array.Copy(request, data, pdu, 1, 4);   // echo
                    return 5;
                }

                case ModbusProtocol.WriteSingleRegister:
                {
                    if (dataLength != 4) return Fail(pdu, function, ModbusProtocol.IllegalDataValue);
                    int address = ModbusProtocol.GetUShort(request, data);
                    datastore.HoldingRegisters[address] = ModbusProtocol.GetUShort(request, data + 2);
                    Array.Copy(request, data, pdu, 1, 4);   // echo
                    return 5;
                }

                case ModbusProtocol.WriteMultipleCoils:
                {
                    if (dataLength < 5) return Fail(pdu, function, ModbusProtocol.IllegalDataValue);
                    int start = ModbusProtocol.GetUShort(request, data);
                    int count = ModbusProtocol.GetUShort(request, data + 2);
                    int bytes = request[data + 4];
                    if (count < 1 || count > ModbusProtocol.MaxWriteBits || bytes != (count + 7) / 8 || dataLength != 5 + bytes)
                        return Fail(pdu, function, ModbusProtocol.IllegalDataValue);
                    if (start + count > 65536) return Fail(pdu, function, ModbusProtocol.IllegalDataAddress);

                    for (int i = 0; i < count; i++)
                        datastore.Coils[start + i] = (request[data + 5 + i / 8] & (1 << (i % 8))) != 0;
                    Array.Copy(request, data, pdu, 1, 4);   // start and quantity
                    return 5;
                }

                case ModbusProtocol.WriteMultipleRegisters:
                {
                    if (dataLength < 5) return Fail(pdu, function, ModbusProtocol.IllegalDataValue);
                    int start = ModbusProtocol.GetUShort(request, data);
                    int count = ModbusProtocol.GetUShort(request, data + 2);
                    int bytes = request[data + 4];
                    if (count < 1 || count > ModbusProtocol.MaxWriteRegisters || bytes != count * 2 || dataLength != 5 + bytes)
                        return Fail(pdu, function, ModbusProtocol.IllegalDataValue);
                    if (start + count > 65536) return Fail(pdu, function, ModbusProtocol.IllegalDataAddress);

                    for (int i = 0; i < count; i++)
                        datastore.HoldingRegisters[start + i] = ModbusProtocol.GetUShort(request, data + 5 + i * 2);
                    Array.Copy(request, data, pdu, 1, 4);   // start and quantity
                    return 5;
                }

                default:
                    return Fail(pdu, function, ModbusProtocol.IllegalFunction);
            }
        }
    }
}
