// Stand-in for the Modbus .NET library's TCP master (client): talks to any Modbus TCP server with function codes 1, 2,
// 3, 4, 5, 6, 15 and 16. A server's exception reply sets Error (reads then return null); a lost connection, a timeout
// or a broken reply throws and leaves the master disconnected. Reads return exactly the count asked.
using System;
using System.IO;
using System.Net.Sockets;

namespace Modbus
{
    /// <summary>OK is 0; 1 to 11 are the Modbus exception codes a server replies with.</summary>
    public enum ModbusError
    {
        OK = 0,
        IllegalFunction = 1,
        IllegalDataAddress = 2,
        IllegalDataValue = 3,
        SlaveDeviceFailure = 4,
        Acknowledge = 5,
        SlaveDeviceBusy = 6,
        MemoryParityError = 8,
        GatewayPathUnavailable = 10,
        GatewayTargetFailed = 11,
        ConnectionFailed = 100
    }

    public sealed class ModbusMasterTCP
    {
        const int TimeoutMilliseconds = 3000;

        readonly string _host;
        readonly int _port;
        readonly object _lock = new object();
        readonly byte[] _frame = new byte[ModbusProtocol.MaxFrame];
        TcpClient _client;
        NetworkStream _stream;
        ushort _transactionId;
        string _connectFailure;

        public ModbusMasterTCP(string host, int port)
        {
            _host = host;
            _port = port;
        }

        public bool Connected { get; private set; }

        /// <summary>The outcome of the last Connect, read or write.</summary>
        public ModbusError Error { get; private set; }

        /// <summary>Connects; a failure sets Error to ConnectionFailed and leaves Connected false.</summary>
        public void Connect()
        {
            lock (_lock)
            {
                Close();
                var client = new TcpClient { NoDelay = true, ReceiveTimeout = TimeoutMilliseconds, SendTimeout = TimeoutMilliseconds };
                try
                {
                    if (!client.ConnectAsync(_host, _port).Wait(TimeoutMilliseconds))
                        throw new TimeoutException("No answer within " + TimeoutMilliseconds / 1000 + " s.");
                }
                catch (Exception e)
                {
                    client.Dispose();
                    Exception inner = e is AggregateException aggregate && aggregate.InnerException != null ? aggregate.InnerException : e;
                    _connectFailure = inner.Message;
                    Error = ModbusError.ConnectionFailed;
                    return;
                }

                _client = client;
                _stream = client.GetStream();
                Connected = true;
                Error = ModbusError.OK;
            }
        }

        public void Disconnect()
        {
            lock (_lock)
            {
                Close();
            }
        }

        void Close()
        {
            Connected = false;
            _stream?.Dispose();
            _client?.Dispose();
            _stream = null;
            _client = null;
        }

        public string GetErrorMessage(ModbusError error)
        {
            switch (error)
            {
                case ModbusError.OK: return "No error.";
                case ModbusError.IllegalFunction: return "Illegal function: the server does not support this function.";
                case ModbusError.IllegalDataAddress: return "Illegal data address: the address range is outside the server's tables.";
                case ModbusError.IllegalDataValue: return "Illegal data value: the quantity or value is not allowed.";
                case ModbusError.SlaveDeviceFailure: return "Server device failure.";
                case ModbusError.Acknowledge: return "Acknowledge: the server is still processing the request.";
                case ModbusError.SlaveDeviceBusy: return "Server device busy.";
                case ModbusError.MemoryParityError: return "Memory parity error.";
                case ModbusError.GatewayPathUnavailable: return "Gateway path unavailable.";
                case ModbusError.GatewayTargetFailed: return "Gateway target device failed to respond (unknown unit id).";
                case ModbusError.ConnectionFailed: return "Cannot connect to " + _host + ":" + _port + ": " + _connectFailure;
                default: return "Modbus exception code " + (int)error + ".";
            }
        }

        public bool[] ReadCoils(byte unitId, ushort start, ushort count) => ReadBits(ModbusProtocol.ReadCoils, unitId, start, count);

        public bool[] ReadDiscreteInputs(byte unitId, ushort start, ushort count) => ReadBits(ModbusProtocol.ReadDiscreteInputs, unitId, start, count);

        public ushort[] ReadHoldingRegisters(byte unitId, ushort start, ushort count) => ReadRegisters(ModbusProtocol.ReadHoldingRegisters, unitId, start, count);

        public ushort[] ReadInputRegisters(byte unitId, ushort start, ushort count) => ReadRegisters(ModbusProtocol.ReadInputRegisters, unitId, start, count);

        public void WriteSingleCoil(byte unitId, ushort address, bool value)
        {
            var data = new byte[4];
            ModbusProtocol.PutUShort(data, 0, address);
            ModbusProtocol.PutUShort(data, 2, value ? 0xFF00 : 0x0000);
            Transact(ModbusProtocol.WriteSingleCoil, unitId, data, 4);
        }

        public void WriteSingleRegister(byte unitId, ushort address, ushort value)
        {
            var data = new byte[4];
            ModbusProtocol.PutUShort(data, 0, address);
            ModbusProtocol.PutUShort(data, 2, value);
            Transact(ModbusProtocol.WriteSingleRegister, unitId, data, 4);
        }

        public void WriteMultipleCoils(byte unitId, ushort start, bool[] values)
        {
            if (values == null || values.Length < 1 || values.Length > ModbusProtocol.MaxWriteBits)
                throw new ArgumentOutOfRangeException(nameof(values), "1 to " + ModbusProtocol.MaxWriteBits + " coils a request.");

            int bytes = (values.Length + 7) / 8;
            var data = new byte[5 + bytes];
            ModbusProtocol.PutUShort(data, 0, start);
            ModbusProtocol.PutUShort(data, 2, values.Length);
            data[4] = (byte)bytes;
            ModbusProtocol.PackBits(values, 0, values.Length, data, 5);
            Transact(ModbusProtocol.WriteMultipleCoils, unitId, data, 4);
        }

        public void WriteMultipleRegisters(byte unitId, ushort start, ushort[] values)
        {
            if (values == null || values.Length < 1 || values.Length > ModbusProtocol.MaxWriteRegisters)
                throw new ArgumentOutOfRangeException(nameof(values), "1 to " + ModbusProtocol.MaxWriteRegisters + " registers a request.");

            var data = new byte[5 + values.Length * 2];
            ModbusProtocol.PutUShort(data, 0, start);
            ModbusProtocol.PutUShort(data, 2, values.Length);
            data[4] = (byte)(values.Length * 2);
            for (int i = 0; i < values.Length; i++)
                ModbusProtocol.PutUShort(data, 5 + i * 2, values[i]);
            Transact(ModbusProtocol.WriteMultipleRegisters, unitId, data, 4);
        }

        bool[] ReadBits(byte function, byte unitId, ushort start, ushort count)
        {
            byte[] reply = Transact(function, unitId, ReadRequest(start, count), 1 + (count + 7) / 8);
            if (reply == null) return null;

            var values = new bool[count];
            for (int i = 0; i < count; i++)
                values[i] = (reply[1 + i / 8] & (1 << (i % 8))) != 0;
            return values;
        }

        ushort[] ReadRegisters(byte function, byte unitId, ushort start, ushort count)
        {
            byte[] reply = Transact(function, unitId, ReadRequest(start, count), 1 + count * 2);
            if (reply == null) return null;

            var values = new ushort[count];
            for (int i = 0; i < count; i++)
                values[i] = ModbusProtocol.GetUShort(reply, 1 + i * 2);
            return values;
        }

        static byte[] ReadRequest(ushort start, ushort count)
        {
            var data = new byte[4];
            ModbusProtocol.PutUShort(data, 0, start);
            ModbusProtocol.PutUShort(data, 2, count);
            return data;
        }

        /// <summary>
        /// Sends one request and returns the reply's data after the function code (of the expected length), or null when
        /// the server answered with an exception (Error tells which).
        /// </summary>
        byte[] Transact(byte function, byte unitId, byte[] data, int expectedLength)
        {
            lock (_lock)
            {
                if (!Connected) throw new IOException("Not connected to a Modbus TCP server.");

                try
                {
                    ushort transactionId = ++_transactionId;
                    var request = new byte[8 + data.Length];
                    ModbusProtocol.PutUShort(request, 0, transactionId);
                    ModbusProtocol.PutUShort(request, 4, 2 + data.Length);
                    request[6] = unitId;
                    request[7] = function;
                    Array.Copy(data, 0, request, 8, data.Length);
                    _stream.Write(request, 0, request.Length);

                    int length = ModbusProtocol.ReadFrame(_stream, _frame);
                    if (length == 0) throw new EndOfStreamException("The server closed the connection.");
                    if (ModbusProtocol.GetUShort(_frame, 0) != transactionId || ModbusProtocol.GetUShort(_frame, 2) != 0 || _frame[6] != unitId)
                        throw new IOException("The reply does not match the request.");

                    if (_frame[7] == (function | 0x80) && length == 9)
                    {
                        Error = (ModbusError)_frame[8];
                        return null;
                    }
                    bool read = function <= ModbusProtocol.ReadInputRegisters;
                    if (_frame[7] != function || length != 8 + expectedLength || (read && _frame[8] != expectedLength - 1))
                        throw new IOException("Invalid reply to function " + function + ".");

                    Error = ModbusError.OK;
                    var reply = new byte[expectedLength];
                    Array.Copy(_frame, 8, reply, 0, expectedLength);
                    return reply;
                }
                catch (Exception)
                {
                    Close();
                    throw;
                }
            }
        }
    }
}
