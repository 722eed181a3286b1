// Stand-in for the DAQ board SDK's device handle: opens a simulated board of BDaqSimulation by device number and
// hands out its digital, analog-input and analog-output modules.
namespace Automation.BDaq
{
    public class BDaqDevice
    {
        readonly SimulatedBoard _board;
        bool _open;

        BDaqDevice(SimulatedBoard board)
        {
            _board = board;
            _open = true;
            Property = new BDaqProperty(this);
        }

        public int DeviceNumber => _board.DeviceNumber;

        public BDaqProperty Property { get; }

        public static ErrorCode Open(int deviceNumber, AccessMode mode, out BDaqDevice device)
        {
            SimulatedBoard board = BDaqSimulation.Find(deviceNumber);
            if (board == null)
            {
                device = null;
                return ErrorCode.ErrorDeviceNotExist;
            }

            device = new BDaqDevice(board);
            return ErrorCode.Success;
        }

        public ErrorCode GetModule(int index, out BDaqDio module)
        {
            module = null;
            ErrorCode check = Check(index, _board.DigitalInputs.Length + _board.DigitalOutputs.Length);
            if (check == ErrorCode.Success)
                module = new BDaqDio(this);
            return check;
        }

        public ErrorCode GetModule(int index, out BDaqAi module)
        {
            module = null;
            ErrorCode check = Check(index, _board.AnalogInputs.Length);
            if (check == ErrorCode.Success)
                module = new BDaqAi(this);
            return check;
        }

        public ErrorCode GetModule(int index, out BDaqAo module)
        {
            module = null;
            ErrorCode check = Check(index, _board.AnalogOutputs.Length);
            if (check == ErrorCode.Success)
                module = new BDaqAo(this);
            return check;
        }

        public void Close()
        {
            _open = false;
        }

        /// <summary>The board, while this handle is open and the board is still plugged in; null otherwise.</summary>
        internal SimulatedBoard Board => _open && BDaqSimulation.Find(_board.DeviceNumber) == _board ? _board : null;

        ErrorCode Check(int index, int channels)
        {
            if (Board == null)
                return ErrorCode.ErrorDeviceNotOpened;
            if (index != 0 || channels == 0)
                return ErrorCode.ErrorFuncNotSpted;
            return ErrorCode.Success;
        }
    }

    public class BDaqProperty
    {
        readonly BDaqDevice _device;

        internal BDaqProperty(BDaqDevice device)
        {
            _device = device;
        }

        public ErrorCode Get(PropertyId id, out int value)
        {
            value = 0;
            SimulatedBoard board = _device.Board;
            if (board == null)
                return ErrorCode.ErrorDeviceNotOpened;
            if (id != PropertyId.CFG_DeviceProductID)
                return ErrorCode.ErrorFuncNotSpted;
            value = (int)board.ProductId;
            return ErrorCode.Success;
        }
    }
}
