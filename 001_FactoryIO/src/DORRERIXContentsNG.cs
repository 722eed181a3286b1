/*
 * Builds the socket panel for the DORRERIX driver. Awake wraps the driver held by DriverManager in
 * a proxy, stores it as the shared driverProxy and finds the "MainChunk" child before base.Awake
 * runs. ConfigChunks rebuilds that chunk with one socket for each entry in the proxy's bit and
 * numeric arrays, and labels each socket with an address built from the proxy's offsets.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class DORRERIXContentsNG : GenericDriverContentsNG
{
	private DORRERIXProxy dorrerixProxy;

	private GenericDriverChunkNG chunk;

	protected override void Awake()
	{
		dorrerixProxy = new DORRERIXProxy(DriverManager.Instance.DORRERIXDriver);
		driverProxy = dorrerixProxy;
		chunk = transform.Find("MainChunk").GetComponent<GenericDriverChunkNG>();
		base.Awake();
	}

	public override void ConfigChunks()
	{
		// Empties the tag and socket lists first, so the sockets added below land at index 0
		// onward and the names set by index go to the right sockets.
		base.ConfigChunks();
		chunk.ClearItems();
		int bitInputCount = driverProxy.bit_input_array.Length;
		int bitOutputCount = driverProxy.bit_output_array.Length;
		int numericInputCount = driverProxy.numeric_input_array.Length;
		int numericOutputCount = driverProxy.numeric_output_array.Length;
		int address = 0;
		for (int i = 0; i < bitInputCount; i++)
		{
			AddBitInputToChunk(chunk);
			// Bits are grouped eight to a byte: with bit_input_offset 0, i = 10 gives "I1.2".
			biSockets[i].Name = string.Format("I{0}.{1}", dorrerixProxy.bit_input_offset + i / 8, i % 8);
		}
		for (int j = 0; j < bitOutputCount; j++)
		{
			AddBitOutputToChunk(chunk);
			boSockets[j].Name = string.Format("Q{0}.{1}", dorrerixProxy.bit_output_offset + j / 8, j % 8);
		}
		for (int k = 0; k < numericInputCount; k++)
		{
			AddNumericInputToChunk(chunk);
			// Each numeric entry takes two address units: with numeric_input_offset 0, k = 3 gives
			// "IW6".
			address = k * 2 + dorrerixProxy.numeric_input_offset;
			niSockets[k].Name = string.Format("IW{0}", address);
		}
		for (int l = 0; l < numericOutputCount; l++)
		{
			AddNumericOutputToChunk(chunk);
			address = l * 2 + dorrerixProxy.numeric_output_offset;
			noSockets[l].Name = string.Format("QW{0}", address);
		}
		chunk.Configurate();
		ScreenSizeChanged();
	}
}
