/*
 * Shared base for driver panels that map a driver proxy's I/O arrays onto tag items and sockets,
 * kept as eight kinds of list pairs: bit, float, int and numeric, each split into input and
 * output. A subclass sets driverProxy in Awake, and in ConfigChunks it calls this base to empty
 * every list and then fills them through the Add...ToChunk helpers. ConfigMemories binds each tag
 * to the proxy entry at the same index, and UpdateChunks lights each socket from the proxy's
 * current value. The On...Changed handlers send a tag's point back to the proxy by its index, and
 * the connection properties read straight from the proxy.
 */
using System;
using FactoryIO.Scripting;
using System.Collections.Generic;
using UnityEngine;

public abstract class GenericDriverContentsNG : DriverContentsNG
{
	/// <summary>
	/// Set by each subclass in Awake before base.Awake; the binding, update, handler and connection
	/// members use it without a null check.
	/// </summary>
	protected GenericDriverProxy driverProxy;

	/// <summary>
	/// Each tag list lines up by index with one proxy array: biTags with bit_input_array, boTags
	/// with bit_output_array, and so on for the float, int and numeric lists.
	/// </summary>
	protected List<DWTagItemNG> biTags = new List<DWTagItemNG>();

	protected List<DWTagItemNG> boTags = new List<DWTagItemNG>();

	protected List<DWTagItemNG> fiTags = new List<DWTagItemNG>();

	protected List<DWTagItemNG> foTags = new List<DWTagItemNG>();

	protected List<DWTagItemNG> iiTags = new List<DWTagItemNG>();

	protected List<DWTagItemNG> ioTags = new List<DWTagItemNG>();

	protected List<DWTagItemNG> niTags = new List<DWTagItemNG>();

	protected List<DWTagItemNG> noTags = new List<DWTagItemNG>();

	/// <summary>
	/// Each socket list lines up by index with the tag list of the same kind; UpdateChunks sets
	/// IsOn on every socket in it.
	/// </summary>
	protected List<DWSocketNG> biSockets = new List<DWSocketNG>();

	protected List<DWSocketNG> boSockets = new List<DWSocketNG>();

	protected List<DWSocketNG> fiSockets = new List<DWSocketNG>();

	protected List<DWSocketNG> foSockets = new List<DWSocketNG>();

	protected List<DWSocketNG> iiSockets = new List<DWSocketNG>();

	protected List<DWSocketNG> ioSockets = new List<DWSocketNG>();

	protected List<DWSocketNG> niSockets = new List<DWSocketNG>();

	protected List<DWSocketNG> noSockets = new List<DWSocketNG>();

	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Sets IOChanged to null on each tag, skipping null entries.
	/// </summary>
	private void RemoveHandlers(List<DWTagItemNG> tags)
	{
		for (int i = 0; i < tags.Count; i++)
		{
			if (tags[i] != null)
			{
				tags[i].IOChanged = null;
			}
		}
	}

	/// <summary>
	/// Clears IOChanged on the tags of all eight kinds after base.OnDestroy has run.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		RemoveHandlers(biTags);
		RemoveHandlers(boTags);
		RemoveHandlers(fiTags);
		RemoveHandlers(foTags);
		RemoveHandlers(iiTags);
		RemoveHandlers(ioTags);
		RemoveHandlers(niTags);
		RemoveHandlers(noTags);
	}

	/// <summary>
	/// Each wrapper hands the tag list, socket list and change handler of one kind to the overload
	/// that takes them, so a subclass only passes the chunk.
	/// </summary>
	protected void AddBitInputToChunk(GenericDriverChunkNG chunk)
	{
		AddBitInputToChunk(chunk, biTags, biSockets, OnBitInputChanged);
	}

	protected void AddBitOutputToChunk(GenericDriverChunkNG chunk)
	{
		AddBitOutputToChunk(chunk, boTags, boSockets, OnBitOutputChanged);
	}

	protected void AddFloatInputToChunk(GenericDriverChunkNG chunk)
	{
		AddFloatInputToChunk(chunk, fiTags, fiSockets, OnFloatInputChanged);
	}

	protected void AddFloatOutputToChunk(GenericDriverChunkNG chunk)
	{
		AddFloatOutputToChunk(chunk, foTags, foSockets, OnFloatOutputChanged);
	}

	protected void AddIntInputToChunk(GenericDriverChunkNG chunk)
	{
		AddIntInputToChunk(chunk, iiTags, iiSockets, OnIntInputChanged);
	}

	protected void AddIntOutputToChunk(GenericDriverChunkNG chunk)
	{
		AddIntOutputToChunk(chunk, ioTags, ioSockets, OnIntOutputChanged);
	}

	protected void AddNumericInputToChunk(GenericDriverChunkNG chunk)
	{
		AddNumericInputToChunk(chunk, niTags, niSockets, OnNumericInputChanged);
	}

	protected void AddNumericOutputToChunk(GenericDriverChunkNG chunk)
	{
		AddNumericOutputToChunk(chunk, noTags, noSockets, OnNumericOutputChanged);
	}

	/// <summary>
	/// Binds tag i of each list to entry i of the proxy array of the same kind. Each proxy array
	/// must have at least as many entries as its tag list, or the indexing throws. While the lists
	/// are still empty, nothing is bound.
	/// </summary>
	public override void ConfigMemories()
	{
		for (int i = 0; i < biTags.Count; i++)
		{
			biTags[i].Initialize(driverProxy.bit_input_array[i], EngineIO.MemoryType.Input, PointIO.DataType.Bit);
		}
		for (int j = 0; j < boTags.Count; j++)
		{
			boTags[j].Initialize(driverProxy.bit_output_array[j], EngineIO.MemoryType.Output, PointIO.DataType.Bit);
		}
		for (int k = 0; k < fiTags.Count; k++)
		{
			fiTags[k].Initialize(driverProxy.float_input_array[k], EngineIO.MemoryType.Input, PointIO.DataType.Float);
		}
		for (int l = 0; l < foTags.Count; l++)
		{
			foTags[l].Initialize(driverProxy.float_output_array[l], EngineIO.MemoryType.Output, PointIO.DataType.Float);
		}
		for (int m = 0; m < iiTags.Count; m++)
		{
			iiTags[m].Initialize(driverProxy.int_input_array[m], EngineIO.MemoryType.Input, PointIO.DataType.Int);
		}
		for (int n = 0; n < ioTags.Count; n++)
		{
			ioTags[n].Initialize(driverProxy.int_output_array[n], EngineIO.MemoryType.Output, PointIO.DataType.Int);
		}
		for (int i = 0; i < niTags.Count; i++)
		{
			// Numeric tags get the combined Float | Int data type rather than a single type.
			niTags[i].Initialize(driverProxy.numeric_input_array[i], EngineIO.MemoryType.Input, PointIO.DataType.Float | PointIO.DataType.Int);
		}
		for (int i = 0; i < noTags.Count; i++)
		{
			noTags[i].Initialize(driverProxy.numeric_output_array[i], EngineIO.MemoryType.Output, PointIO.DataType.Float | PointIO.DataType.Int);
		}
	}

	/// <summary>
	/// Input sockets show the value the proxy holds to write, and output sockets show the value it
	/// read. Non-bit values count as on when they are nonzero, so 0.5f lights a socket and 0f does
	/// not.
	/// </summary>
	protected override void UpdateChunks()
	{
		base.UpdateChunks();
		for (int i = 0; i < biSockets.Count; i++)
		{
			biSockets[i].IsOn = driverProxy.get_to_write_bit_value(i);
		}
		for (int j = 0; j < boSockets.Count; j++)
		{
			boSockets[j].IsOn = driverProxy.get_to_read_bit_value(j);
		}
		for (int k = 0; k < fiSockets.Count; k++)
		{
			fiSockets[k].IsOn = driverProxy.get_to_write_float_value(k) != 0f;
		}
		for (int l = 0; l < foSockets.Count; l++)
		{
			foSockets[l].IsOn = driverProxy.get_to_read_float_value(l) != 0f;
		}
		for (int m = 0; m < iiSockets.Count; m++)
		{
			iiSockets[m].IsOn = driverProxy.get_to_write_int_value(m) != 0;
		}
		for (int n = 0; n < ioSockets.Count; n++)
		{
			ioSockets[n].IsOn = driverProxy.get_to_read_int_value(n) != 0;
		}
		for (int i = 0; i < niSockets.Count; i++)
		{
			niSockets[i].IsOn = driverProxy.get_to_write_numeric_value(i) != 0f;
		}
		for (int i = 0; i < noSockets.Count; i++)
		{
			noSockets[i].IsOn = driverProxy.get_to_read_numeric_value(i) != 0f;
		}
	}

	/// <summary>
	/// Only empties the sixteen lists. It leaves the chunk's items alone, which is why each
	/// subclass also calls chunk.ClearItems.
	/// </summary>
	public override void ConfigChunks()
	{
		biTags.Clear();
		boTags.Clear();
		fiTags.Clear();
		foTags.Clear();
		iiTags.Clear();
		ioTags.Clear();
		niTags.Clear();
		noTags.Clear();
		biSockets.Clear();
		boSockets.Clear();
		fiSockets.Clear();
		foSockets.Clear();
		iiSockets.Clear();
		ioSockets.Clear();
		niSockets.Clear();
		noSockets.Clear();
	}

	/// <summary>
	/// A tag that tests false under Unity's object check, as null or destroyed, gives index -1;
	/// otherwise its own Index picks the proxy entry.
	/// </summary>
	public void OnBitInputChanged(DWTagItemNG inputTag)
	{
		int index = ((!inputTag) ? (-1) : inputTag.Index);
		driverProxy.set_bit_input(index, (BitIO)inputTag.PointIO);
	}

	public void OnBitOutputChanged(DWTagItemNG outputTag)
	{
		int index = ((!outputTag) ? (-1) : outputTag.Index);
		driverProxy.set_bit_output(index, (BitIO)outputTag.PointIO);
	}

	public void OnFloatInputChanged(DWTagItemNG inputTag)
	{
		int index = ((!inputTag) ? (-1) : inputTag.Index);
		driverProxy.set_float_input(index, (FloatIO)inputTag.PointIO);
	}

	public void OnFloatOutputChanged(DWTagItemNG outputTag)
	{
		int index = ((!outputTag) ? (-1) : outputTag.Index);
		driverProxy.set_float_output(index, (FloatIO)outputTag.PointIO);
	}

	public void OnIntInputChanged(DWTagItemNG inputTag)
	{
		int index = ((!inputTag) ? (-1) : inputTag.Index);
		driverProxy.set_int_input(index, (IntIO)inputTag.PointIO);
	}

	public void OnIntOutputChanged(DWTagItemNG outputTag)
	{
		int index = ((!outputTag) ? (-1) : outputTag.Index);
		driverProxy.set_int_output(index, (IntIO)outputTag.PointIO);
	}

	/// <summary>
	/// The numeric handlers are virtual and pass the PointIO without a cast, matching the combined
	/// Float | Int type set in ConfigMemories.
	/// </summary>
	public virtual void OnNumericInputChanged(DWTagItemNG inputTag)
	{
		int index = ((!inputTag) ? (-1) : inputTag.Index);
		driverProxy.set_numeric_input(index, inputTag.PointIO);
	}

	public virtual void OnNumericOutputChanged(DWTagItemNG outputTag)
	{
		int index = ((!outputTag) ? (-1) : outputTag.Index);
		driverProxy.set_numeric_output(index, outputTag.PointIO);
	}

	public override void Clear()
	{
		// The proxy is cleared before the base panel is cleared.
		driverProxy.clear();
		base.Clear();
	}

	public override void Connect()
	{
		// The base connect always runs, but the proxy connects only while its enable_connect flag
		// is true; Disconnect follows the same rule.
		base.Connect();
		if (EnableConnect)
		{
			driverProxy.connect();
		}
	}

	public override void Disconnect()
	{
		base.Disconnect();
		if (EnableConnect)
		{
			driverProxy.disconnect();
		}
	}

	/// <summary>
	/// These state properties read the proxy on every call and cache nothing.
	/// </summary>
	public override bool Connected
	{
		get
		{
			return driverProxy.connected;
		}
	}

	public override bool Started
	{
		get
		{
			return driverProxy.started;
		}
	}

	public override bool IsConnecting
	{
		get
		{
			return driverProxy.is_connecting;
		}
	}

	public override bool EnableConnect
	{
		get
		{
			return driverProxy.enable_connect;
		}
	}

	public override bool AutoConnect
	{
		get
		{
			return driverProxy.auto_connect;
		}
	}

	public override bool IsServer
	{
		get
		{
			return driverProxy.is_server;
		}
	}

	public override bool HasError
	{
		get
		{
			return driverProxy.has_error;
		}
	}

	/// <summary>
	/// Return the live lists, not copies, so changes made by callers change this panel's lists.
	/// </summary>
	public List<DWTagItemNG> BITags
	{
		get
		{
			return biTags;
		}
	}

	public List<DWSocketNG> BISockets
	{
		get
		{
			return biSockets;
		}
	}

	public List<DWTagItemNG> BOTags
	{
		get
		{
			return boTags;
		}
	}

	public List<DWSocketNG> BOSockets
	{
		get
		{
			return boSockets;
		}
	}

	public List<DWTagItemNG> FITags
	{
		get
		{
			return fiTags;
		}
	}

	public List<DWSocketNG> FISockets
	{
		get
		{
			return fiSockets;
		}
	}

	public List<DWTagItemNG> FOTags
	{
		get
		{
			return foTags;
		}
	}

	public List<DWSocketNG> FOSockets
	{
		get
		{
			return foSockets;
		}
	}

	public List<DWTagItemNG> IITags
	{
		get
		{
			return iiTags;
		}
	}

	public List<DWSocketNG> IISockets
	{
		get
		{
			return iiSockets;
		}
	}

	public List<DWTagItemNG> IOTags
	{
		get
		{
			return ioTags;
		}
	}

	public List<DWSocketNG> IOSockets
	{
		get
		{
			return ioSockets;
		}
	}

	public List<DWTagItemNG> NITags
	{
		get
		{
			return niTags;
		}
	}

	public List<DWSocketNG> NISockets
	{
		get
		{
			return niSockets;
		}
	}

	public List<DWTagItemNG> NOTags
	{
		get
		{
			return noTags;
		}
	}

	public List<DWSocketNG> NOSockets
	{
		get
		{
			return noSockets;
		}
	}

	/// <summary>
	/// Any memory type other than Input, Output or Memory is shown as "Other".
	/// </summary>
	public virtual string GetMemoryTypeFor(PointIO point)
	{
		switch (point.MemoryType)
		{
		case EngineIO.MemoryType.Input:
			return "Input";
		case EngineIO.MemoryType.Output:
			return "Output";
		case EngineIO.MemoryType.Memory:
			return "Memory";
		default:
			return "Other";
		}
	}

	/// <summary>
	/// Bit is shown as "Bool" and Float as "Real"; any value that matches none of the three cases
	/// is shown as "Other".
	/// </summary>
	public virtual string GetDataTypeFor(PointIO point)
	{
		switch (point.Type)
		{
		case PointIO.DataType.Bit:
			return "Bool";
		case PointIO.DataType.Int:
			return "Int";
		case PointIO.DataType.Float:
			return "Real";
		default:
			return "Other";
		}
	}
}
