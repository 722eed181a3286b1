// Stand-in for the Modbus .NET library's data store: the four tables of one unit (slave id) that ModbusSlaveTCP
// serves, each indexable by the whole Modbus address range 0..65535.
namespace Modbus
{
    public sealed class Datastore
    {
        const int TableSize = 65536;

        public Datastore(byte unitId)
        {
            UnitID = unitId;
        }

        public byte UnitID { get; }

        public bool[] Coils { get; } = new bool[TableSize];

        public bool[] DiscreteInputs { get; } = new bool[TableSize];

        public ushort[] HoldingRegisters { get; } = new ushort[TableSize];

        public ushort[] InputRegisters { get; } = new ushort[TableSize];
    }
}
