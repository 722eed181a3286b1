// Stand-in only (no such type in the DAQ board SDK): the simulated boards that the stand-in SDK sees as
// installed. None by default; a test adds a board, then plays its other side: it sets the digital and analog
// inputs the driver reads and reads the digital and analog outputs the driver wrote.
using System;
using System.Collections.Generic;

namespace Automation.BDaq
{
    public static class BDaqSimulation
    {
        static readonly List<SimulatedBoard> _boards = new List<SimulatedBoard>();

        /// <summary>
        /// Plugs in a board. A USB-4704 has 1 digital input port, 1 digital output port, 8 analog inputs and 2 analog
        /// outputs; any other product id gets the USB-4750 layout: 2 digital input and 2 digital output ports.
        /// </summary>
        public static SimulatedBoard AddBoard(ProductId productId, string description, int deviceNumber)
        {
            lock (_boards)
            {
                if (_boards.Exists(b => b.DeviceNumber == deviceNumber))
                    throw new ArgumentException("A simulated board already has device number " + deviceNumber);
                var board = new SimulatedBoard(productId, description, deviceNumber);
                _boards.Add(board);
                return board;
            }
        }

        /// <summary>Unplugs a board; handles open on it fail from then on.</summary>
        public static void RemoveBoard(int deviceNumber)
        {
            lock (_boards)
                _boards.RemoveAll(b => b.DeviceNumber == deviceNumber);
        }

        public static void Clear()
        {
            lock (_boards)
                _boards.Clear();
        }

        internal static SimulatedBoard BoardAt(int index)
        {
            lock (_boards)
                return index >= 0 && index < _boards.Count ? _boards[index] : null;
        }

        internal static SimulatedBoard Find(int deviceNumber)
        {
            lock (_boards)
                return _boards.Find(b => b.DeviceNumber == deviceNumber);
        }

        internal static ErrorCode Copy<T>(BDaqDevice device, Func<SimulatedBoard, T[]> area, int start, int count, T[] data, bool toBoard)
        {
            SimulatedBoard board = device.Board;
            if (board == null)
                return ErrorCode.ErrorDeviceNotOpened;
            T[] image = area(board);
            if (data == null || start < 0 || count < 0 || start + count > image.Length || count > data.Length)
                return ErrorCode.ErrorParamOutOfRange;
            lock (board)
            {
                if (toBoard)
                    Array.Copy(data, 0, image, start, count);
                else
                    Array.Copy(image, start, data, 0, count);
            }
            return ErrorCode.Success;
        }
    }

    /// <summary>
    /// One simulated board. Inputs are what the test sets and the driver reads; outputs are what the driver wrote.
    /// Lock the board while touching several values that belong together.
    /// </summary>
    public class SimulatedBoard
    {
        internal SimulatedBoard(ProductId productId, string description, int deviceNumber)
        {
            ProductId = productId;
            Description = description ?? string.Empty;
            DeviceNumber = deviceNumber;
            bool is4704 = productId == ProductId.BD_USB4704;
            DigitalInputs = new byte[is4704 ? 1 : 2];
            DigitalOutputs = new byte[is4704 ? 1 : 2];
            AnalogInputs = new double[is4704 ? 8 : 0];
            AnalogOutputs = new double[is4704 ? 2 : 0];
        }

        public ProductId ProductId { get; }
        public string Description { get; }
        public int DeviceNumber { get; }

        /// <summary>Digital input ports, 8 lines each (bit n = line n).</summary>
        public byte[] DigitalInputs { get; }
        /// <summary>Digital output ports as last written by the driver.</summary>
        public byte[] DigitalOutputs { get; }
        /// <summary>Analog input channels in volts.</summary>
        public double[] AnalogInputs { get; }
        /// <summary>Analog output channels in volts as last written by the driver.</summary>
        public double[] AnalogOutputs { get; }
    }
}
