/*
 * Builds the socket panel for the Modbus TCP client driver. Awake wraps the driver held by
 * DriverManager in a proxy and finds the "MainChunk" child. ConfigChunks rebuilds one socket for
 * each proxy array entry and names it by Modbus table and address, then refreshes the chunk's
 * description before configuring it. Bit and numeric inputs are always labeled as coils and
 * holding registers, while the labels for outputs follow the proxy's read flags.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class ModbusTCPClientContentsNG : GenericDriverContentsNG
{
	private ModbusTCPClientProxy modbusTCPClientProxy;

	private GenericDriverChunkNG chunk;

	protected override void Awake()
	{
		modbusTCPClientProxy = new ModbusTCPClientProxy(DriverManager.Instance.ModbusTCPClientDriver);
		driverProxy = modbusTCPClientProxy;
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
			string discreteTable = "Coil";
			// Addresses go up by one for each entry: with bit_input_offset 100, i = 2 gives "Coil
			// 102".
			address = i + modbusTCPClientProxy.bit_input_offset;
			biSockets[i].Name = string.Format("{0} {1}", discreteTable, address);
		}
		for (int j = 0; j < bitOutputCount; j++)
		{
			AddBitOutputToChunk(chunk);
			// When read_coils is true, bit outputs are labeled "Coil"; otherwise they are labeled
			// "Input".
			string discreteTable = ((!modbusTCPClientProxy.read_coils) ? "Input" : "Coil");
			address = j + modbusTCPClientProxy.bit_output_offset;
			boSockets[j].Name = string.Format("{0} {1}", discreteTable, address);
		}
		for (int k = 0; k < numericInputCount; k++)
		{
			AddNumericInputToChunk(chunk);
			string registerTable = "Holding Reg";
			address = k + modbusTCPClientProxy.numeric_input_offset;
			niSockets[k].Name = string.Format("{0} {1}", registerTable, address);
		}
		for (int l = 0; l < numericOutputCount; l++)
		{
			AddNumericOutputToChunk(chunk);
			// When read_holding_registers is true, numeric outputs are labeled "Holding Reg";
			// otherwise they are labeled "Input Reg".
			string registerTable = ((!modbusTCPClientProxy.read_holding_registers) ? "Input Reg" : "Holding Reg");
			address = l + modbusTCPClientProxy.numeric_output_offset;
			noSockets[l].Name = string.Format("{0} {1}", registerTable, address);
		}
		// The description is set before Configurate runs on the chunk.
		UpdateProperties();
		chunk.Configurate();
		ScreenSizeChanged();
	}

	public override void UpdateProperties()
	{
		base.UpdateProperties();
		// With a null or empty ip_address, the first line shows the localized localhost text and
		// no port; otherwise it shows ip_address:port. The slave id is on the second line in both
		// cases.
		if (string.IsNullOrEmpty(modbusTCPClientProxy.ip_address))
		{
			chunk.Description = string.Format("{0}: {1}\n{2}:{3}", Localization.Get("$DW_Server"), Localization.Get("$DW_Localhost"), Localization.Get("$DW_SLAVEID"), modbusTCPClientProxy.slave_id);
		}
		else
		{
			chunk.Description = string.Format("{0}: {1}:{2}\n{3}:{4}", Localization.Get("$DW_Server"), modbusTCPClientProxy.ip_address, modbusTCPClientProxy.port, Localization.Get("$DW_SLAVEID"), modbusTCPClientProxy.slave_id);
		}
	}
}
