// Stand-in for the DAQ board SDK's device enumeration: lists the simulated boards of BDaqSimulation.
using System.Text;

namespace Automation.BDaq
{
    public static class BDaqApi
    {
        /// <summary>
        /// Describes the index-th installed device. Past the last one (or with none) deviceNumber is -1 and the
        /// answer is an error, which ends the callers' scan loop.
        /// </summary>
        public static ErrorCode AdxDeviceGetLinkageInfo(int parent, int index, out int deviceNumber, StringBuilder description, out int size)
        {
            SimulatedBoard board = BDaqSimulation.BoardAt(index);
            if (board == null)
            {
                deviceNumber = -1;
                size = 0;
                return ErrorCode.ErrorDeviceNotExist;
            }

            deviceNumber = board.DeviceNumber;
            description?.Clear().Append(board.Description);
            size = board.Description.Length;
            return ErrorCode.Success;
        }
    }
}
