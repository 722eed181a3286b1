/*
 * Modbus TCP server panel: fills one chunk from the server proxy's bit and numeric arrays. It
 * labels each socket by the Modbus table that the proxy flags select, plus an offset address, and
 * it describes the listening endpoint and slave ID.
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
		int num = driverProxy.bit_input_array.Length;
		int num2 = driverProxy.bit_output_array.Length;
		int num3 = driverProxy.numeric_input_array.Length;
		int num4 = driverProxy.numeric_output_array.Length;
		int num5 = 0;
		for (int i = 0; i < num; i++)
		{
			AddBitInputToChunk(chunk);
			// Input bits are named Coil when write_coils is set, otherwise Input; index 0 with
			// offset 5 gives "Coil 5" or "Input 5".
			string arg = ((!modbusTCPServerProxy.write_coils) ? "Input" : "Coil");
			num5 = i + modbusTCPServerProxy.bit_input_offset;
			biSockets[i].Name = string.Format("{0} {1}", arg, num5);
		}
		for (int j = 0; j < num2; j++)
		{
			AddBitOutputToChunk(chunk);
			// For outputs the flag selects the other way: read_input_discretes chooses Input,
			// otherwise Coil.
			string arg2 = ((!modbusTCPServerProxy.read_input_discretes) ? "Coil" : "Input");
			num5 = j + modbusTCPServerProxy.bit_output_offset;
			boSockets[j].Name = string.Format("{0} {1}", arg2, num5);
		}
		for (int k = 0; k < num3; k++)
		{
			AddNumericInputToChunk(chunk);
			// Registers follow the same pattern: write_holding_registers picks Holding Reg for
			// inputs, and read_input_registers picks Input Reg for outputs.
			string arg3 = ((!modbusTCPServerProxy.write_holding_registers) ? "Input Reg" : "Holding Reg");
			num5 = k + modbusTCPServerProxy.numeric_input_offset;
			niSockets[k].Name = string.Format("{0} {1}", arg3, num5);
		}
		for (int l = 0; l < num4; l++)
		{
			AddNumericOutputToChunk(chunk);
			string arg4 = ((!modbusTCPServerProxy.read_input_registers) ? "Holding Reg" : "Input Reg");
			num5 = l + modbusTCPServerProxy.numeric_output_offset;
			noSockets[l].Name = string.Format("{0} {1}", arg4, num5);
		}
		UpdateProperties();
		chunk.Configurate();
		ScreenSizeChanged();
	}

	public override void UpdateProperties()
	{
		base.UpdateProperties();
		// Shows the DNS name, then the local IP and port in parentheses, then the slave ID on a
		// second line.
		chunk.Description = string.Format("{0} ({1}:{2})\n{3}:{4}", modbusTCPServerProxy.dns, modbusTCPServerProxy.local_ip, modbusTCPServerProxy.port, Localization.Get("$DW_SLAVEID"), modbusTCPServerProxy.slave_id);
	}
}
