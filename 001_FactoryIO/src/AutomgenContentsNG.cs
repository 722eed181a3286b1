/*
 * Fills one chunk with bit and numeric sockets for the Automgen driver, one socket per proxy array
 * entry. Each socket is labelled with a prefix plus the matching proxy offset. The chunk
 * description shows the proxy's name, local IP and port.
 */
using UnityEngine;

using FactoryIO.Scripting;

public class AutomgenContentsNG : GenericDriverContentsNG {
	
	private AutomgenProxy automgenProxy;
	
	private GenericDriverChunkNG chunk;
	
	protected override void Awake() {
	
		this.automgenProxy = new AutomgenProxy(DriverManager.Instance.AutomgenDriver);

		// The proxy must be assigned before base.Awake runs, because ConfigChunks reads
		// driverProxy.
		this.driverProxy = this.automgenProxy;
		
		this.chunk = this.transform.Find("MainChunk").GetComponent<GenericDriverChunkNG>();
		
		base.Awake();
	}
	
	public override void ConfigChunks() {
		
		base.ConfigChunks();
		
		this.chunk.ClearItems();
		
		int bi_array_size = this.driverProxy.bit_input_array.Length;
		int bo_array_size = this.driverProxy.bit_output_array.Length;
		
		int ni_array_size = this.driverProxy.numeric_input_array.Length;
		int no_array_size = this.driverProxy.numeric_output_array.Length;

		for (int i = 0; i < bi_array_size; i++) {
				
			this.AddBitInputToChunk(this.chunk);
			// Labels continue from the offset. For example, an offset of 8 makes the first input
			// "i8".
			this.biSockets[i].Name = string.Format("i{0}", this.automgenProxy.bit_input_offset + i);
		}
		
		for (int i = 0; i < bo_array_size; i++) {

			this.AddBitOutputToChunk(this.chunk);
			this.boSockets[i].Name = string.Format("o{0}", this.automgenProxy.bit_output_offset + i);
		}
		
		for (int i = 0; i < ni_array_size; i++) {

			this.AddNumericInputToChunk(this.chunk);
			// Numeric inputs and outputs both use the "m" prefix and differ only by their own
			// offsets.
			this.niSockets[i].Name = string.Format("m{0}", this.automgenProxy.numeric_input_offset + i);
		}
		
		for (int i = 0; i < no_array_size; i++) {

			this.AddNumericOutputToChunk(this.chunk);
			this.noSockets[i].Name = string.Format("m{0}", this.automgenProxy.numeric_output_offset + i);
		}
		
		// Properties are set before Configurate so the description is in place when the chunk lays
		// itself out.
		this.UpdateProperties();
		
		this.chunk.Configurate();
		
		this.ScreenSizeChanged();
	}
	
	public override void UpdateProperties() {

		this.chunk.Description = string.Format("{0} ({1}:{2})",
		                                       this.automgenProxy.dns,
		                                       this.automgenProxy.local_ip,
		                                       this.automgenProxy.port);
		
		base.UpdateProperties();
	}
}
