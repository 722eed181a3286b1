using UnityEngine;

/// <summary>
/// SLC-5 panel; bit tags use the same sixteen-bit word/bit naming as MicroLogix.
/// </summary>
public class AllenBradleySLC5ContentsNG : AllenBradleyContentsNG {
	
	protected override void Awake() {

		// Proxy is created before base.Awake, which copies it into driverProxy.
		this.allenBradleyProxy = new FactoryIO.Scripting.AllenBradleyProxy(DriverManager.Instance.AllenBradleySLC5);

		base.Awake();
	}
	
	
	/// <summary>
	/// Sets the socket Bit Input name.
	/// Overriden by the MicroLogix and SLC-5/05 CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetBitInputSocketName(int index) {
		
		// Index 17 with offset 1 gives word 2 and bit 1, shown as prefix then "2/1".
		this.biSockets[index].Name = string.Format("{0}{1}/{2}",
		                                           this.allenBradleyProxy.bit_input_prefix,
		                                           this.allenBradleyProxy.bit_input_offset + (index / 16),
		                                           index % 16);
	}
	
	/// <summary>
	/// Sets the socket Bit Output name.
	/// Overriden by the MicroLogix and SLC-5/05 CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetBitOutputSocketName(int index) {

		// Output bits follow the same word/bit split as the inputs.
		this.boSockets[index].Name = string.Format("{0}{1}/{2}",
		                                           this.allenBradleyProxy.bit_output_prefix,
		                                           this.allenBradleyProxy.bit_output_offset + (index / 16),
		                                           index % 16);
	}
	
	/// <summary>
	/// Sets the socket Float Input name.
	/// Overriden by the MicroLogix and SLC-5/05 CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetFloatInputSocketName(int index) {
		
		// Non-bit tags keep one address per index, with no word/bit split.
		this.fiSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.float_input_prefix,
		                                           this.allenBradleyProxy.float_input_offset + index);
	}
	
	/// <summary>
	/// Sets the socket Float Output name.
	/// Overriden by the MicroLogix and SLC-5/05 CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetFloatOutputSocketName(int index) {

		this.foSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.float_output_prefix,
		                                           this.allenBradleyProxy.float_output_offset + index);
	}
	
	/// <summary>
	/// Sets the socket Int Input name.
	/// Overriden by the MicroLogix and SLC-5/05 CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetIntInputSocketName(int index) {

		this.iiSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.int_input_prefix,
		                                           this.allenBradleyProxy.int_input_offset + index);
	}
	
	/// <summary>
	/// Sets the socket Int Output name.
	/// Overriden by the MicroLogix and SLC-5/05 CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetIntOutputSocketName(int index) {

		this.ioSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.int_output_prefix,
		                                           this.allenBradleyProxy.int_output_offset + index);
	}
}
