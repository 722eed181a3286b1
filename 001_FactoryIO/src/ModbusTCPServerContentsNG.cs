/*
 * Builds the socket panel for the Modbus TCP server driver. Awake wraps the driver held by
 * DriverManager in a proxy and finds the "MainChunk" child. ConfigChunks rebuilds one socket for
 * each proxy array entry and labels it with a Modbus table and address, refreshing the description
 * before the chunk is configured. For every kind of socket, the table name comes from one of the
 * proxy's write or read flags.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class ModbusTCPServerContentsNG : GenericDriverContentsNG
{
	private ModbusTCPServerProxy modbusTCPServerProxy;

	private GenericDriverChunkNG chunk;

	protected override void Awake()
	{
		modbusTCPServerProxy = new ModbusTCPServerProxy(DriverManager.Instance.ModbusTCPServerDriver);
		driverProxy = modbusTCPServerProxy;
		chunk = transform.Find("MainChunk").GetComponent<GenericDriverChunkNG>();
		base.Awake();
	}

	public override void ConfigChunks()
	{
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
			// When write_coils is true, bit inputs are labeled "Coil", else "Input"; with
			// bit_input_offset 0 and the flag false, i = 5 gives "Input 5".
			string discreteTable = ((!modbusTCPServerProxy.write_coils) ? "Input" : "Coil");
			address = i + modbusTCPServerProxy.bit_input_offset;
			biSockets[i].Name = string.Format("{0} {1}", discreteTable, address);
		}
		for (int j = 0; j < bitOutputCount; j++)
		{
			AddBitOutputToChunk(chunk);
			// This test is the reverse of the one above: a true read_input_discretes gives
			// "Input", and false gives "Coil".
			string discreteTable = ((!modbusTCPServerProxy.read_input_discretes) ? "Coil" : "Input");
			address = j + modbusTCPServerProxy.bit_output_offset;
			boSockets[j].Name = string.Format("{0} {1}", discreteTable, address);
		}
		for (int k = 0; k < numericInputCount; k++)
		{
			AddNumericInputToChunk(chunk);
			// When write_holding_registers is true, numeric inputs are labeled "Holding Reg";
			// otherwise they are labeled "Input Reg".
			string registerTable = ((!modbusTCPServerProxy.write_holding_registers) ? "Input Reg" : "Holding Reg");
			address = k + modbusTCPServerProxy.numeric_input_offset;
			niSockets[k].Name = string.Format("{0} {1}", registerTable, address);
		}
		for (int l = 0; l < numericOutputCount; l++)
		{
			AddNumericOutputToChunk(chunk);
			// When read_input_registers is true, numeric outputs are labeled "Input Reg";
			// otherwise they are labeled "Holding Reg".
			string registerTable = ((!modbusTCPServerProxy.read_input_registers) ? "Holding Reg" : "Input Reg");
			address = l + modbusTCPServerProxy.numeric_output_offset;
			noSockets[l].Name = string.Format("{0} {1}", registerTable, address);
		}
		UpdateProperties();
		chunk.Configurate();
		ScreenSizeChanged();
	}

	public override void UpdateProperties()
	{
		base.UpdateProperties();
		// The first line gives the proxy's dns followed by local_ip:port in parentheses, and the
		// second line gives the slave id.
		chunk.Description = string.Format("{0} ({1}:{2})\n{3}:{4}", modbusTCPServerProxy.dns, modbusTCPServerProxy.local_ip, modbusTCPServerProxy.port, Localization.Get("$DW_SLAVEID"), modbusTCPServerProxy.slave_id);
	}
}
