using System;

using UnityEngine;

using FactoryIO.Scripting;

/// <summary>
/// Base panel for the Allen-Bradley controller families; subclasses must assign allenBradleyProxy
/// before calling base.Awake, since Awake copies it into driverProxy.
/// </summary>
public abstract class AllenBradleyContentsNG : GenericDriverContentsNG {
	
	protected AllenBradleyProxy allenBradleyProxy;
	
	protected GenericDriverChunkNG chunk;
	
	protected UIWidget poweredByLabel;

	protected override void Awake() {
		
		// Copied here so the generic base class reads the same proxy; a subclass that assigns
		// allenBradleyProxy after base.Awake leaves driverProxy unset.
		this.driverProxy = this.allenBradleyProxy;
		
		this.chunk = this.transform.Find("MainChunk").GetComponent<GenericDriverChunkNG>();
		
		this.poweredByLabel = this.transform.Find("PoweredByLabel").GetComponent<UIWidget>();
		
		base.Awake();
	}

	protected override void OnEnable() {
		
		base.OnEnable();
		
		// Anchors are refreshed after base.OnEnable so the label and bottom widget follow any
		// layout the base class changed on enable.
		this.poweredByLabel.UpdateAnchors();
		this.bottomWidget.UpdateAnchors();
	}
	
	/// <summary>
	/// Copies live state into the sockets each refresh; socket counts must not exceed the proxy
	/// data arrays or the indexing throws.
	/// </summary>
	protected override void UpdateChunks() {
		
		for (int i = 0; i < this.biSockets.Count; ++i) {
			this.biSockets[i].IsOn = this.allenBradleyProxy.bit_input_data.Values[i];
			// A false result marks a failed tag, so HasError is its negation.
			this.biSockets[i].HasError = !this.allenBradleyProxy.bit_input_data.Results[i];
			this.biSockets[i].Error = this.allenBradleyProxy.bit_input_data.Infos[i];
		}
		
		for (int i = 0; i < this.boSockets.Count; ++i) {
			this.boSockets[i].IsOn = this.allenBradleyProxy.bit_output_data.Values[i];
			this.boSockets[i].HasError = !this.allenBradleyProxy.bit_output_data.Results[i];
			this.boSockets[i].Error = this.allenBradleyProxy.bit_output_data.Infos[i];
		}
		
		for (int i = 0; i < this.fiSockets.Count; ++i) {
			// Float and int tags show as on for any non-zero value, so a 0.0 reading shows off and
			// any other value shows on.
			this.fiSockets[i].IsOn = this.allenBradleyProxy.float_input_data.Values[i] != 0;
			this.fiSockets[i].HasError = !this.allenBradleyProxy.float_input_data.Results[i];
			this.fiSockets[i].Error = this.allenBradleyProxy.float_input_data.Infos[i];
		}
		
		for (int i = 0; i < this.foSockets.Count; ++i) {
			this.foSockets[i].IsOn = this.allenBradleyProxy.float_output_data.Values[i] != 0;
			this.foSockets[i].HasError = !this.allenBradleyProxy.float_output_data.Results[i];
			this.foSockets[i].Error = this.allenBradleyProxy.float_output_data.Infos[i];
		}
		
		for (int i = 0; i < this.iiSockets.Count; ++i) {
			this.iiSockets[i].IsOn = this.allenBradleyProxy.int_input_data.Values[i] != 0;
			this.iiSockets[i].HasError = !this.allenBradleyProxy.int_input_data.Results[i];
			this.iiSockets[i].Error = this.allenBradleyProxy.int_input_data.Infos[i];
		}
		
		for (int i = 0; i < this.ioSockets.Count; ++i) {
			this.ioSockets[i].IsOn = this.allenBradleyProxy.int_output_data.Values[i] != 0;
			this.ioSockets[i].HasError = !this.allenBradleyProxy.int_output_data.Results[i];
			this.ioSockets[i].Error = this.allenBradleyProxy.int_output_data.Infos[i];
		}
	}
	
	/// <summary>
	/// Rebuilds every socket from the proxy array sizes; an empty array simply adds no sockets of
	/// that kind.
	/// </summary>
	public override void ConfigChunks() {
		
		base.ConfigChunks();
		
		this.chunk.ClearItems();
		
		int bi_array_size = this.driverProxy.bit_input_array.Length;
		int bo_array_size = this.driverProxy.bit_output_array.Length;
		
		int fi_array_size = this.driverProxy.float_input_array.Length;
		int fo_array_size = this.driverProxy.float_output_array.Length;

		int ii_array_size = this.driverProxy.int_input_array.Length;
		int io_array_size = this.driverProxy.int_output_array.Length;
		
		for (int i = 0; i < bi_array_size; i++) {
			
			// The socket must be added before it is named, because the name setter indexes the
			// list the add just grew.
			this.AddBitInputToChunk(this.chunk);
			this.SetBitInputSocketName(i);
		}
		
		for (int i = 0; i < bo_array_size; i++) {
			
			this.AddBitOutputToChunk(this.chunk);
			this.SetBitOutputSocketName(i);
		}
		
		for (int i = 0; i < fi_array_size; i++) {
			
			this.AddFloatInputToChunk(this.chunk);
			this.SetFloatInputSocketName(i);
		}
		
		for (int i = 0; i < fo_array_size; i++) {
			
			this.AddFloatOutputToChunk(this.chunk);
			this.SetFloatOutputSocketName(i);
		}
		
		for (int i = 0; i < ii_array_size; i++) {
			
			this.AddIntInputToChunk(this.chunk);
			this.SetIntInputSocketName(i);
		}
		
		for (int i = 0; i < io_array_size; i++) {
			
			this.AddIntOutputToChunk(this.chunk);
			this.SetIntOutputSocketName(i);
		}
		
		// Properties are set before Configurate so the chunk lays out with its final description.
		this.UpdateProperties();
		
		this.chunk.Configurate();
		
		// Called last so the window resizes to the rebuilt chunk.
		this.ScreenSizeChanged();
	}
	
	public override void UpdateProperties() {
		
		base.UpdateProperties();
		
		// An unset or empty ip_address shows the localized not-defined text instead of a blank
		// host.
		this.chunk.Description = string.Format("{0}: {1}",
		                                       Localization.Get("$DW_HOSTNAME"),
		                                       string.IsNullOrEmpty(this.allenBradleyProxy.ip_address) ? Localization.Get("$DW_NOTDEFINED") : this.allenBradleyProxy.ip_address);
	}

	/// <summary>
	/// Sets the socket Bit Input name.
	/// Could be overriden by subclasses IF the CPU has
	/// a difference on the address nomenclature on that type of memory.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected virtual void SetBitInputSocketName(int index) {
		
		// Default naming is prefix plus offset plus index, so offset 100 and index 3 give prefix
		// followed by 103.
		this.biSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.bit_input_prefix,
		                                           this.allenBradleyProxy.bit_input_offset + index);
	}
	
	/// <summary>
	/// Sets the socket Bit Output name.
	/// Could be overriden by subclasses IF the CPU has
	/// a difference on the address nomenclature on that type of memory.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected virtual void SetBitOutputSocketName(int index) {

		this.boSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.bit_output_prefix,
		                                           this.allenBradleyProxy.bit_output_offset + index);
	}
	
	/// <summary>
	/// Sets the socket Float Input name.
	/// Could be overriden by subclasses IF the CPU has
	/// a difference on the address nomenclature on that type of memory.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected virtual void SetFloatInputSocketName(int index) {
		
		this.fiSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.float_input_prefix,
		                                           this.allenBradleyProxy.float_input_offset + index);
	}
	
	/// <summary>
	/// Sets the socket Float Output name.
	/// Could be overriden by subclasses IF the CPU has
	/// a difference on the address nomenclature on that type of memory.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected virtual void SetFloatOutputSocketName(int index) {
		
		this.foSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.float_output_prefix,
		                                           this.allenBradleyProxy.float_output_offset + index);
	}
	
	/// <summary>
	/// Sets the socket Int Input name.
	/// Could be overriden by subclasses IF the CPU has
	/// a difference on the address nomenclature on that type of memory.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected virtual void SetIntInputSocketName(int index) {
		
		this.iiSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.int_input_prefix,
		                                           this.allenBradleyProxy.int_input_offset + index);
	}
	
	/// <summary>
	/// Sets the socket Int Output name.
	/// Could be overriden by subclasses IF the CPU has
	/// a difference on the address nomenclature on that type of memory.
	/// </summary>
	/// <param name="index"> Index of the socket. </param>
	protected virtual void SetIntOutputSocketName(int index) {
		
		this.ioSockets[index].Name = string.Format("{0}{1}",
		                                           this.allenBradleyProxy.int_output_prefix,
		                                           this.allenBradleyProxy.int_output_offset + index);
	}
}
