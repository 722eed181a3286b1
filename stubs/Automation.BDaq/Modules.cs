// Stand-in for the DAQ board SDK's I/O modules: digital ports (DiRead/DoWrite) and analog channels (Ai Read,
// Ao Write) copy to and from the simulated board's arrays.
using System;

namespace Automation.BDaq
{
    public class BDaqDio
    {
        readonly BDaqDevice _device;

        internal BDaqDio(BDaqDevice device)
        {
            _device = device;
        }

        /// <summary>Reads count digital input ports (8 lines each) from port on.</summary>
        public ErrorCode DiRead(int port, int count, byte[] data)
        {
            return BDaqSimulation.Copy(_device, b => b.DigitalInputs, port, count, data, toBoard: false);
        }

        /// <summary>Writes count digital output ports (8 lines each) from port on.</summary>
        public ErrorCode DoWrite(int port, int count, byte[] data)
        {
            return BDaqSimulation.Copy(_device, b => b.DigitalOutputs, port, count, data, toBoard: true);
        }
    }

    public class BDaqAi
    {
        readonly BDaqDevice _device;

        internal BDaqAi(BDaqDevice device)
        {
            _device = device;
        }

        /// <summary>Reads count analog input channels (volts) from channel on.</summary>
        public ErrorCode Read(int channel, int count, double[] data)
        {
            return BDaqSimulation.Copy(_device, b => b.AnalogInputs, channel, count, data, toBoard: false);
        }
    }

    public class BDaqAo
    {
        readonly BDaqDevice _device;

        internal BDaqAo(BDaqDevice device)
        {
            _device = device;
        }

        /// <summary>Writes count analog output channels (volts) from channel on.</summary>
        public ErrorCode Write(int channel, int count, double[] data)
        {
            return BDaqSimulation.Copy(_device, b => b.AnalogOutputs, channel, count, data, toBoard: true);
        }
    }
}
