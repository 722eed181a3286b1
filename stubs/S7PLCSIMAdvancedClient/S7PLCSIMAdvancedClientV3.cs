// Stand-in for the client of the advanced PLC simulator's helper program. No helper is started: the client
// exchanges I/O in memory with a simulated instance of S7PLCSIMAdvancedSimulation, found by instance name.
using System;

public class S7PLCSIMAdvancedClientV3
{
    readonly string _driverPath;
    readonly string _fileName;
    S7PLCSIMAdvancedInstance _instance;

    /// <summary>driverPath and fileName name the helper program a real client would start; they are kept only.</summary>
    public S7PLCSIMAdvancedClientV3(string driverPath, string fileName)
    {
        _driverPath = driverPath;
        _fileName = fileName;
    }

    /// <summary>True while connected to an instance that is still running.</summary>
    public bool Connected => _instance != null && S7PLCSIMAdvancedSimulation.Find(_instance.Name) == _instance;

    /// <summary>Connects to the running instance of that name; throws when there is none.</summary>
    public void Connect(string instanceName)
    {
        S7PLCSIMAdvancedInstance instance = S7PLCSIMAdvancedSimulation.Find(instanceName);
        if (instance == null)
            throw new InvalidOperationException($"No PLC instance named '{instanceName}' is running.");
        _instance = instance;
    }

    public void Disconnect()
    {
        _instance = null;
    }

    /// <summary>Stops the helper program; there is none here, so this only drops the link.</summary>
    public void TerminateAll()
    {
        _instance = null;
    }

    /// <summary>
    /// One exchange: writes the input bits (from byte bitInputOffset on, bit i = byte i / 8, bit i % 8) and the
    /// numeric inputs (from byte numericInputOffset on, 2 bytes each if useWords else 4, high byte first), then reads
    /// bitOutputCount output bits and numericOutputCount numeric outputs the same way (words sign-extended).
    /// Throws when not connected or an address is out of range.
    /// </summary>
    public void ReadWrite(bool useWords, int bitInputOffset, int bitOutputOffset, int bitOutputCount, int numericInputOffset, int numericOutputOffset, int numericOutputCount, bool[] bitInputs, int[] numericInputs, out bool[] bitOutputs, out int[] numericOutputs)
    {
        if (!Connected)
            throw new InvalidOperationException("Not connected to a PLC instance.");

        int size = useWords ? 2 : 4;
        byte[] inputs = _instance.Inputs;
        byte[] outputs = _instance.Outputs;
        int bitInputCount = bitInputs?.Length ?? 0;
        int numericInputCount = numericInputs?.Length ?? 0;
        CheckRange(inputs, bitInputOffset, (bitInputCount + 7) / 8);
        CheckRange(inputs, numericInputOffset, numericInputCount * size);
        CheckRange(outputs, bitOutputOffset, (bitOutputCount + 7) / 8);
        CheckRange(outputs, numericOutputOffset, numericOutputCount * size);

        lock (inputs)
        {
            for (int i = 0; i < bitInputCount; i++)
            {
                int index = bitInputOffset + i / 8;
                if (bitInputs[i])
                    inputs[index] |= (byte)(1 << (i % 8));
                else
                    inputs[index] &= (byte)~(1 << (i % 8));
            }
            for (int i = 0; i < numericInputCount; i++)
            {
                int index = numericInputOffset + i * size;
                for (int b = 0; b < size; b++)
                    inputs[index + b] = (byte)(numericInputs[i] >> (8 * (size - 1 - b)));
            }
        }

        bitOutputs = new bool[bitOutputCount];
        numericOutputs = new int[numericOutputCount];
        lock (outputs)
        {
            for (int i = 0; i < bitOutputCount; i++)
                bitOutputs[i] = (outputs[bitOutputOffset + i / 8] & (1 << (i % 8))) != 0;
            for (int i = 0; i < numericOutputCount; i++)
            {
                int index = numericOutputOffset + i * size;
                numericOutputs[i] = useWords
                    ? (short)((outputs[index] << 8) | outputs[index + 1])
                    : (outputs[index] << 24) | (outputs[index + 1] << 16) | (outputs[index + 2] << 8) | outputs[index + 3];
            }
        }
    }

    static void CheckRange(byte[] image, int offset, int length)
    {
        if (offset < 0 || length < 0 || offset + length > image.Length)
            throw new ArgumentOutOfRangeException(nameof(offset), $"Address {offset} (+{length} bytes) is outside the PLC's I/O area.");
    }
}
