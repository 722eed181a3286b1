using System;

using UnityEngine;

using FactoryIO.Scripting;

/// <summary>
/// Uses a MicroLogix-specific proxy and names bit tags as word/bit pairs.
/// </summary>
public class AllenBradleyMicroLogixContentsNG : AllenBradleyContentsNG {
	
	protected override void Awake() {
	
		// Proxy is created before base.Awake, which copies it into driverProxy.
		this.allenBradleyProxy = new AllenBradleyMicroLogixProxy(DriverManager.Instance.AllenBradleyMicroLogix);

		base.Awake();
	}
	
	/// <summary>
	/// Sets the socket Bit Input name.
	/// Overriden by the MicroLogix CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetBitInputSocketName(int index) {
		
		// Bits are grouped sixteen per word: index 35 with offset 0 becomes word 2, bit 3, shown
		// as prefix then "2/3".
		this.biSockets[index].Name = string.Format("{0}{1}/{2}",
		                                           this.allenBradleyProxy.bit_input_prefix,
		                                           this.allenBradleyProxy.bit_input_offset + (index / 16),
		                                           index % 16);
	}
	
	/// <summary>
	/// Sets the socket Bit Output name.
	/// Overriden by the MicroLogix CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetBitOutputSocketName(int index) {

		// Same word/bit split as the inputs: index / 16 picks the word past the offset, index % 16
		// the bit.
		this.boSockets[index].Name = string.Format("{0}{1}/{2}",
		                                           this.allenBradleyProxy.bit_output_prefix,
		                                           this.allenBradleyProxy.bit_output_offset + (index / 16),
		                                           index % 16);
	}
	
	/// <summary>
	/// Sets the socket Float Input name.
	/// Overriden by the MicroLogix CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetFloatInputSocketName(int index) {
		
		// Float, int and numeric tags keep the flat prefix plus offset plus index naming of the
		// base class.
		this.fiSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.float_input_prefix,
		                                           this.allenBradleyProxy.float_input_offset + index);
	}
	
	/// <summary>
	/// Sets the socket Float Output name.
	/// Overriden by the MicroLogix CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetFloatOutputSocketName(int index) {

		this.foSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.float_output_prefix,
		                                           this.allenBradleyProxy.float_output_offset + index);
	}
	
	/// <summary>
	/// Sets the socket Int Input name.
	/// Overriden by the MicroLogix CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetIntInputSocketName(int index) {

		this.iiSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.int_input_prefix,
		                                           this.allenBradleyProxy.int_input_offset + index);
	}
	
	/// <summary>
	/// Sets the socket Int Output name.
	/// Overriden by the MicroLogix CPU to use a different nomenclatura.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected override void SetIntOutputSocketName(int index) {

		this.ioSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.int_output_prefix,
		                                           this.allenBradleyProxy.int_output_offset + index);
	}
}
