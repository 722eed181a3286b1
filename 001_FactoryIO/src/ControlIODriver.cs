/*
 * Links the scene's bit, float and int IO points to slots in the shared MemoryMap and launches an
 * external driver process that works on that memory. OnEnable subscribes to DriverManager add and
 * remove events, registers the IO that already exists, pushes the names and then starts the
 * executable. Once per second, CheckControlIOStarted polls register bit 499 and sets Connected
 * when that bit reads true. Each UpdateIO copies input values into Coil memory and Register memory
 * into outputs, then calls MemoryMap.Update. OnDisable unsubscribes and resets every mapped slot.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Diagnostics;
using System.Collections.Generic;
using ControlIO.Engine;
using FactoryIO.Scripting;

public class ControlIODriver : GenericDriver
{
	/// <summary>
	/// Also forms part of the localization key "$DW_DRIVER_" + DriverName used for the startup
	/// message title.
	/// </summary>
	public override string DriverName
	{
		get { return "ControlIO"; }
	}

	public override bool IsServer
	{
		get { return false; }
	}

	/// <summary>
	/// When true, StartExternalDriver returns at once, so CheckControlIOStarted is never scheduled
	/// and this class never sets Connected to true.
	/// </summary>
	public bool dontLaunchDriver = false;

	/// <summary>
	/// Fetched once in Awake and reused by every poll in CheckControlIOStarted; a true value is the
	/// only thing that moves this driver to Connected.
	/// </summary>
	private MemoryBit controlRunningMem;

	/// <summary>
	/// Set by StartExternalDriver and set back to null by the Exited handler.
	/// </summary>
	private Process controlIOProcess;

	/// <summary>
	/// One list per data type and direction. Input pairs use Coil memory and copy IO to memory;
	/// output pairs use Register memory and copy memory to IO.
	/// </summary>
	private List<BitInputPair> bitInputs = new List<BitInputPair>();
	private List<BitOutputPair> bitOutputs = new List<BitOutputPair>();
	private List<FloatInputPair> floatInputs = new List<FloatInputPair>();
	private List<FloatOutputPair> floatOutputs = new List<FloatOutputPair>();
	private List<IntInputPair> intInputs = new List<IntInputPair>();
	private List<IntOutputPair> intOutputs = new List<IntOutputPair>();

	protected override void Awake ()
	{
		base.Awake();

		// The driver starts out disconnected with no error. Connected only turns true after the
		// external process has set the polled register bit.
		EnableConnect = false;
		Connected = false;

		HasError = false;

		MemoryMap.Instance.NamesWriteOnly = true;

		controlRunningMem = MemoryMap.Instance.GetBit(499, MemoryType.Register);
	}

	/// <summary>
	/// Builds the executable path under the app's ExternalDriversPath, starts it, hooks its exit
	/// and shows a startup message. Any exception is logged and turns into HasError; that includes
	/// a missing "Scripting" tagged object, which makes FindWithTag return null and the next call
	/// throw, or a failed Process.Start.
	/// </summary>
	private void StartExternalDriver ()
	{
		if (dontLaunchDriver)
		{
			return;
		}

		try
		{
			App _app = GameObject.FindWithTag("Scripting").GetComponent<App>();

			// Get the path to the dll
			string _dllPath = string.Format("{0}/Control IO/Control IO.exe", _app.ExternalDriversPath);

			controlIOProcess = Process.Start(_dllPath);
			// Process only raises Exited when EnableRaisingEvents is true, so this must be set for
			// OnControlIOProcessExited to run.
			controlIOProcess.EnableRaisingEvents = true;
			controlIOProcess.Exited += OnControlIOProcessExited;
		
			DriverManager.Instance.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), Localization.Get("$DW_DRIVER_Message_StartingControlIO"), true);

			// The guard stops a second repeating schedule from being stacked when the driver is
			// re-enabled while polling is still active.
			if (!IsInvoking("CheckControlIOStarted"))
			{
				InvokeRepeating("CheckControlIOStarted", 1.0f, 1.0f);
			}
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.Log(string.Format("Failed to start Control IO:{0}", ex.Message));
			HasError = true;
		}
	}

	/// <summary>
	/// Unhooks itself and drops the handle, so a later StartExternalDriver works on a fresh Process
	/// object. It does not restart polling.
	/// </summary>
	private void OnControlIOProcessExited (object sender, EventArgs e)
	{
		controlIOProcess.Exited -= OnControlIOProcessExited;
		controlIOProcess = null;

		Connected = false;
	}

	/// <summary>
	/// Each Contains helper is a linear scan that compares with ==. Registering n points of one
	/// kind therefore costs O(n²) comparisons.
	/// </summary>
	private bool ContainsBitInput (BitInput io)
	{
		for (int i = 0; i < bitInputs.Count; i++)
        {
			if (io == bitInputs[i].io)
			{
				return true;
			}
		}

		return false;
	}

	private bool ContainsBitOutput (BitOutput io)
	{
		for (int i = 0; i < bitOutputs.Count; i++)
        {
			if (io == bitOutputs[i].io)
			{
				return true;
			}
		}

		return false;
	}

	private bool ContainsFloatInput (FloatInput io)
	{
		for (int i = 0; i < floatInputs.Count; i++)
        {
			if (io == floatInputs[i].io)
			{
				return true;
			}
		}

		return false;
	}

	private bool ContainsFloatOutput (FloatOutput io)
	{
		for (int i = 0; i < floatOutputs.Count; i++)
        {
			if (io == floatOutputs[i].io)
			{
				return true;
			}
		}

		return false;
	}

	private bool ContainsIntInput (IntInput io)
	{
		for (int i = 0; i < intInputs.Count; i++)
        {
			if (io == intInputs[i].io)
			{
				return true;
			}
		}

		return false;
	}

	private bool ContainsIntOutput (IntOutput io)
	{
		for (int i = 0; i < intOutputs.Count; i++)
        {
			if (io == intOutputs[i].io)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Runs every second after a one second delay. Until the register bit reads true it does
	/// nothing, and it keeps polling until it succeeds or OnDisable or OnDestroy cancel it.
	/// </summary>
	private void CheckControlIOStarted ()
	{
		if (controlRunningMem.Value)
		{
			DriverManager.Instance.CloseDriverMessage.Invoke();
			
			Connected = true;

			if (IsInvoking("CheckControlIOStarted"))
			{
				CancelInvoke("CheckControlIOStarted");
			}
		}
	}
	
	/// <summary>
	/// Each slot is reset while the pairs still hold their references, and only then are the lists
	/// cleared. The final MemoryMap.Update publishes the reset values.
	/// </summary>
	private void ClearIOPoints ()
	{
		for (int i = 0; i < bitInputs.Count; i++)
        {
			bitInputs[i].Reset();
		}

		for (int i = 0; i < bitOutputs.Count; i++)
        {
			bitOutputs[i].Reset();
		}

		for (int i = 0; i < floatInputs.Count; i++)
        {
			floatInputs[i].Reset();
		}

		for (int i = 0; i < floatOutputs.Count; i++)
        {
			floatOutputs[i].Reset();
		}

		for (int i = 0; i < intInputs.Count; i++)
        {
			intInputs[i].Reset();
		}

		for (int i = 0; i < intOutputs.Count; i++)
        {
			intOutputs[i].Reset();
		}

		bitInputs.Clear();
		bitOutputs.Clear();

		floatInputs.Clear();
		floatOutputs.Clear();

		intInputs.Clear();
		intOutputs.Clear();

		MemoryMap.Instance.Update();
	}

	/// <summary>
	/// Ignores a negative address. The branches compare exact runtime types, so an instance of a
	/// subclass of BitInput or BitOutput matches neither branch and is skipped. A new point gets a
	/// slot at its address. For a point already listed, the slot is rebound only if the address
	/// changed.
	/// </summary>
	public void OnBitIOAdded (BitIO io)
	{
		if (io.Address < 0)
		{
			return;
		}

		if (io.GetType() == typeof(BitInput))
		{
			if (!ContainsBitInput((BitInput) io))
			{
				MemoryBit _memory = MemoryMap.Instance.GetBit(io.Address, MemoryType.Coil);

				// Set the memory name (in case the io name isn't null)
				if (io.Name != null)
				{
					_memory.Name = io.Name;
				}
				
				bitInputs.Add(new BitInputPair((BitInput) io, _memory));
			}
			else
			{
				// Check if the address has changed. If so, get a new instance
				// of the memory with the new value

				BitInputPair _pair = null;

				// This loop has no break, so the last match wins. Because the add path never lists
				// a point twice, there is at most one match.
				for (int i = 0; i < bitInputs.Count; i++)
				{
					if (io == bitInputs[i].io)
					{
						_pair = bitInputs[i];
					}
				}

				if (_pair != null)
				{
					// Example: a point moved from address 3 to 7 has the slot at 3 reset, then
					// gets the slot at 7 with its name copied over.
					if (_pair.memory.Address != _pair.io.Address)
					{
						_pair.memory.Reset();
						_pair.memory = MemoryMap.Instance.GetBit(_pair.io.Address, MemoryType.Coil);

						// Set the memory name (in case the io name isn't null)
						if (_pair.io.Name != null)
						{
							_pair.memory.Name = _pair.io.Name;
						}
					}
				}
			}
		}
		else
		if (io.GetType() == typeof(BitOutput))
		{
			if (!ContainsBitOutput((BitOutput) io))
			{
				MemoryBit _memory = MemoryMap.Instance.GetBit(io.Address, MemoryType.Register);

				// Set the memory name (in case the io name isn't null)
				if (io.Name != null)
				{
					_memory.Name = io.Name;
				}

				bitOutputs.Add(new BitOutputPair((BitOutput) io, _memory));
			}
			else
			{
				// Check if the address has changed. If so, get a new instance
				// of the memory with the new value

				BitOutputPair _pair = null;

				for (int i = 0; i < bitOutputs.Count; i++)
				{
					if (io == bitOutputs[i].io)
					{
						_pair = bitOutputs[i];
					}
				}

				if (_pair != null)
				{
					if (_pair.memory.Address != _pair.io.Address)
					{
						_pair.memory.Reset();
						_pair.memory = MemoryMap.Instance.GetBit(_pair.io.Address, MemoryType.Register);

						// Set the memory name (in case the io name isn't null)
						if (_pair.io.Name != null)
						{
							_pair.memory.Name = _pair.io.Name;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Finds the first pair for the point. If none exists, _pair stays null, Contains(null) is
	/// false and nothing changes.
	/// </summary>
	public void OnBitIORemoved (BitIO io)
	{
		if (io.GetType() == typeof(BitInput))
		{
			BitInputPair _pair = null;

			foreach (BitInputPair pair in bitInputs)
			{
				if (pair.io == io)
				{
					_pair = pair;
					break;
				}
			}

			if (bitInputs.Contains(_pair))
			{
				// The pair is removed before its slot is reset. The slot stays in the MemoryMap
				// with default values.
				bitInputs.Remove(_pair);

				// Does not remove the memory but instead sets it to defaults
				_pair.Reset();
			}
		}
		else
		if (io.GetType() == typeof(BitOutput))
		{
			BitOutputPair _pair = null;

			foreach (BitOutputPair pair in bitOutputs)
			{
				if (pair.io == io)
				{
					_pair = pair;
					break;
				}
			}

			if (bitOutputs.Contains(_pair))
			{
				bitOutputs.Remove(_pair);

				// Does not remove the memory but instead sets it to defaults
				_pair.Reset();
			}
		}
	}
	
	/// <summary>
	/// Same flow as OnBitIOAdded, using float slots: Coil for FloatInput and Register for
	/// FloatOutput.
	/// </summary>
	public void OnFloatIOAdded (FloatIO io)
	{
		if (io.Address < 0)
		{
			return;
		}

		if (io.GetType() == typeof(FloatInput))
		{
			if (!ContainsFloatInput((FloatInput) io))
			{
				MemoryFloat _memory = MemoryMap.Instance.GetFloat(io.Address, MemoryType.Coil);

				// Set the memory name (in case the io name isn't null)
				if (io.Name != null)
				{
					_memory.Name = io.Name;
				}
				
				floatInputs.Add(new FloatInputPair((FloatInput) io, _memory));
			}
			else
			{
				// Check if the address has changed. If so, get a new instance
				// of the memory with the new value

				FloatInputPair _pair = null;

				for (int i = 0; i < floatInputs.Count; i++)
				{
					if (io == floatInputs[i].io)
					{
						_pair = floatInputs[i];
					}
				}

				if (_pair != null)
				{
					if (_pair.memory.Address != _pair.io.Address)
					{
						_pair.memory.Reset();
						_pair.memory = MemoryMap.Instance.GetFloat(_pair.io.Address, MemoryType.Coil);

						// Set the memory name (in case the io name isn't null)
						if (_pair.io.Name != null)
						{
							_pair.memory.Name = _pair.io.Name;
						}
					}
				}
			}
		}
		else
		if (io.GetType() == typeof(FloatOutput))
		{
			if (!ContainsFloatOutput((FloatOutput) io))
			{
				MemoryFloat _memory = MemoryMap.Instance.GetFloat(io.Address, MemoryType.Register);

				// Set the memory name (in case the io name isn't null)
				if (io.Name != null)
				{
					_memory.Name = io.Name;
				}

				floatOutputs.Add(new FloatOutputPair((FloatOutput) io, _memory));
			}
			else
			{
				// Check if the address has changed. If so, get a new instance
				// of the memory with the new value

				FloatOutputPair _pair = null;

				for (int i = 0; i < floatOutputs.Count; i++)
				{
					if (io == floatOutputs[i].io)
					{
						_pair = floatOutputs[i];
					}
				}

				if (_pair != null)
				{
					if (_pair.memory.Address != _pair.io.Address)
					{
						_pair.memory.Reset();
						_pair.memory = MemoryMap.Instance.GetFloat(_pair.io.Address, MemoryType.Register);

						// Set the memory name (in case the io name isn't null)
						if (_pair.io.Name != null)
						{
							_pair.memory.Name = _pair.io.Name;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same flow as OnBitIORemoved, applied to the float lists.
	/// </summary>
	public void OnFloatIORemoved (FloatIO io)
	{
		if (io.GetType() == typeof(FloatInput))
		{
			FloatInputPair _pair = null;

			foreach (FloatInputPair pair in floatInputs)
			{
				if (pair.io == io)
				{
					_pair = pair;
					break;
				}
			}

			if (floatInputs.Contains(_pair))
			{
				floatInputs.Remove(_pair);

				// Does not remove the memory but instead sets it to defaults
				_pair.Reset();
			}
		}
		else
		if (io.GetType() == typeof(FloatOutput))
		{
			FloatOutputPair _pair = null;

			foreach (FloatOutputPair pair in floatOutputs)
			{
				if (pair.io == io)
				{
					_pair = pair;
					break;
				}
			}

			if (floatOutputs.Contains(_pair))
			{
				floatOutputs.Remove(_pair);

				// Does not remove the memory but instead sets it to defaults
				_pair.Reset();
			}
		}
	}
	
	/// <summary>
	/// Same flow as OnBitIOAdded, using int slots: Coil for IntInput and Register for IntOutput.
	/// </summary>
	public void OnIntIOAdded (IntIO io)
	{
		if (io.Address < 0)
		{
			return;
		}

		if (io.GetType() == typeof(IntInput))
		{
			if (!ContainsIntInput((IntInput) io))
			{
				MemoryInt _memory = MemoryMap.Instance.GetInt(io.Address, MemoryType.Coil);

				// Set the memory name (in case the io name isn't null)
				if (io.Name != null)
				{
					_memory.Name = io.Name;
				}
				
				intInputs.Add(new IntInputPair((IntInput) io, _memory));
			}
			else
			{
				// Check if the address has changed. If so, get a new instance
				// of the memory with the new value

				IntInputPair _pair = null;

				for (int i = 0; i < intInputs.Count; i++)
				{
					if (io == intInputs[i].io)
					{
						_pair = intInputs[i];
					}
				}

				if (_pair != null)
				{
					if (_pair.memory.Address != _pair.io.Address)
					{
						_pair.memory.Reset();
						_pair.memory = MemoryMap.Instance.GetInt(_pair.io.Address, MemoryType.Coil);

						// Set the memory name (in case the io name isn't null)
						if (_pair.io.Name != null)
						{
							_pair.memory.Name = _pair.io.Name;
						}
					}
				}
			}
		}
		else
		if (io.GetType() == typeof(IntOutput))
		{
			if (!ContainsIntOutput((IntOutput) io))
			{
				MemoryInt _memory = MemoryMap.Instance.GetInt(io.Address, MemoryType.Register);

				// Set the memory name (in case the io name isn't null)
				if (io.Name != null)
				{
					_memory.Name = io.Name;
				}

				intOutputs.Add(new IntOutputPair((IntOutput) io, _memory));
			}
			else
			{
				// Check if the address has changed. If so, get a new instance
				// of the memory with the new value

				IntOutputPair _pair = null;

				for (int i = 0; i < intOutputs.Count; i++)
				{
					if (io == intOutputs[i].io)
					{
						_pair = intOutputs[i];
					}
				}

				if (_pair != null)
				{
					if (_pair.memory.Address != _pair.io.Address)
					{
						_pair.memory.Reset();
						_pair.memory = MemoryMap.Instance.GetInt(_pair.io.Address, MemoryType.Register);

						// Set the memory name (in case the io name isn't null)
						if (_pair.io.Name != null)
						{
							_pair.memory.Name = _pair.io.Name;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same flow as OnBitIORemoved, applied to the int lists.
	/// </summary>
	public void OnIntIORemoved (IntIO io)
	{
		if (io.GetType() == typeof(IntInput))
		{
			IntInputPair _pair = null;

			foreach (IntInputPair pair in intInputs)
			{
				if (pair.io == io)
				{
					_pair = pair;
					break;
				}
			}

			if (intInputs.Contains(_pair))
			{
				intInputs.Remove(_pair);

				// Does not remove the memory but instead sets it to defaults
				_pair.Reset();
			}
		}
		else
		if (io.GetType() == typeof(IntOutput))
		{
			IntOutputPair _pair = null;

			foreach (IntOutputPair pair in intOutputs)
			{
				if (pair.io == io)
				{
					_pair = pair;
					break;
				}
			}

			if (intOutputs.Contains(_pair))
			{
				intOutputs.Remove(_pair);

				// Does not remove the memory but instead sets it to defaults
				_pair.Reset();
			}
		}
	}

	/// <summary>
	/// Copies each point's current name into its slot. Unlike the add path, this runs without a
	/// null check, so a null name is written too.
	/// </summary>
	protected override void OnIONamesChanged ()
	{
		base.OnIONamesChanged();

		for (int i = 0; i < bitInputs.Count; i++)
        {
			bitInputs[i].UpdateName();
		}

		for (int i = 0; i < bitOutputs.Count; i++)
        {
			bitOutputs[i].UpdateName();
		}

		for (int i = 0; i < floatInputs.Count; i++)
        {
			floatInputs[i].UpdateName();
		}

		for (int i = 0; i < floatOutputs.Count; i++)
        {
			floatOutputs[i].UpdateName();
		}

		for (int i = 0; i < intInputs.Count; i++)
        {
			intInputs[i].UpdateName();
		}

		for (int i = 0; i < intOutputs.Count; i++)
        {
			intOutputs[i].UpdateName();
		}
	}

	/// <summary>
	/// Subscribes first and then replays the existing IO, so points added before enabling are also
	/// registered. The Contains checks keep the replay from adding a point twice. The external
	/// process is started only after the slots are mapped and named.
	/// </summary>
	protected override void OnEnable ()
	{
		base.OnEnable();

		DriverManager.Instance.OnBitIOAdded += OnBitIOAdded;
		DriverManager.Instance.OnBitIORemoved += OnBitIORemoved;
		
		DriverManager.Instance.OnFloatIOAdded += OnFloatIOAdded;
		DriverManager.Instance.OnFloatIORemoved += OnFloatIORemoved;

		DriverManager.Instance.OnIntIOAdded += OnIntIOAdded;
		DriverManager.Instance.OnIntIORemoved += OnIntIORemoved;

		foreach (BitIO io in DriverManager.Instance.GetBitIO())
        {
			OnBitIOAdded(io);
		}

		foreach (FloatIO io in DriverManager.Instance.GetFloatIO())
        {
			OnFloatIOAdded(io);
		}

		foreach (IntIO io in DriverManager.Instance.GetIntIO())
        {
			OnIntIOAdded(io);
		}

		OnIONamesChanged();

		StartExternalDriver();
	}

	/// <summary>
	/// Returns before moving any value unless the license is valid, the application is genuine and
	/// this driver is unlocked. In that case the IO and the memory keep their last values.
	/// </summary>
	protected override void UpdateIO ()
	{
		base.UpdateIO();

		if (!_license.Data.Valid || !Application.genuine || !_license.ControlIODriverUnlocked)
		{
			return;
		}

		for (int i = 0; i < bitInputs.Count; i++)
        {
			bitInputs[i].Update();
		}

		for (int i = 0; i < bitOutputs.Count; i++)
        {
			bitOutputs[i].Update();
		}

		for (int i = 0; i < floatInputs.Count; i++)
        {
			floatInputs[i].Update();
		}

		for (int i = 0; i < floatOutputs.Count; i++)
        {
			floatOutputs[i].Update();
		}

		for (int i = 0; i < intInputs.Count; i++)
        {
			intInputs[i].Update();
		}

		for (int i = 0; i < intOutputs.Count; i++)
        {
			intOutputs[i].Update();
		}
				
		// Publishes this frame's copies to the memory map after every pair has run.
		MemoryMap.Instance.Update();
	}

	/// <summary>
	/// Marks the driver disconnected, stops polling, unsubscribes and resets all mapped slots. It
	/// does not touch controlIOProcess.
	/// </summary>
	protected override void OnDisable ()
	{
		Connected = false;

		if (IsInvoking("CheckControlIOStarted"))
		{
			CancelInvoke("CheckControlIOStarted");
		}

		DriverManager.Instance.OnBitIOAdded -= OnBitIOAdded;
		DriverManager.Instance.OnBitIORemoved -= OnBitIORemoved;
		
		DriverManager.Instance.OnFloatIOAdded -= OnFloatIOAdded;
		DriverManager.Instance.OnFloatIORemoved -= OnFloatIORemoved;

		DriverManager.Instance.OnIntIOAdded -= OnIntIOAdded;
		DriverManager.Instance.OnIntIORemoved -= OnIntIORemoved;

		ClearIOPoints();
	}

	protected override void OnDestroy ()
	{
		if (IsInvoking("CheckControlIOStarted"))
		{
			CancelInvoke("CheckControlIOStarted");
		}

		// Removing a handler that is not attached has no effect on a C# event, so unsubscribing
		// here after OnDisable has already done so does no harm.
		DriverManager.Instance.OnBitIOAdded -= OnBitIOAdded;
		DriverManager.Instance.OnBitIORemoved -= OnBitIORemoved;
		
		DriverManager.Instance.OnFloatIOAdded -= OnFloatIOAdded;
		DriverManager.Instance.OnFloatIORemoved -= OnFloatIORemoved;

		DriverManager.Instance.OnIntIOAdded -= OnIntIOAdded;
		DriverManager.Instance.OnIntIORemoved -= OnIntIORemoved;

		base.OnDestroy();
	}
	
	/// <summary>
	/// Writes nothing, so the IO mapping is not persisted. It is rebuilt from DriverManager each
	/// time OnEnable runs.
	/// </summary>
	protected override void DoSerialization (XmlWriter writer)
	{
		// The driver cannot be serialized
	}

	protected override void DoDeserialization (XmlNode node, Version version)
	{
		// The driver cannot be deserialized
	}

	/// <summary>
	/// Runs the base clear, then resets and drops every pair the same way OnDisable does.
	/// </summary>
	public override void Clear ()
	{
		base.Clear();

		ClearIOPoints();
	}

	/// <summary>
	/// Binds one bit input to one Coil slot. Update first rebinds if the input's address moved,
	/// then writes the input's value into the slot.
	/// </summary>
	private class BitInputPair
	{
		public BitInput io;
		public MemoryBit memory;

		public BitInputPair (BitInput io, MemoryBit memory)
		{
			this.io = io;
			this.memory = memory;
		}

		public void Update ()
		{		
			// An address of -1 keeps the current slot. Any other change resets the old slot before
			// fetching the new one, so a stale value does not stay at the old address.
			if (io.Address != -1 && io.Address != memory.Address)
			{
				memory.Reset();
				memory = MemoryMap.Instance.GetBit(io.Address, MemoryType.Coil);
			}
		
			memory.Value = io.Value;
		}

		public void UpdateName ()
		{
			memory.Name = io.Name;
		}

		public void Reset ()
		{
			memory.Reset();
		}
	}

	/// <summary>
	/// Same rebinding as BitInputPair, but with Register memory, and the value flows from memory
	/// into the output.
	/// </summary>
	private class BitOutputPair
	{
		public BitOutput io;
		public MemoryBit memory;

		public BitOutputPair (BitOutput io, MemoryBit memory)
		{
			this.io = io;
			this.memory = memory;
		}

		public void Update ()
		{
			if (io.Address != -1 && io.Address != memory.Address)
			{
				memory.Reset();
				memory = MemoryMap.Instance.GetBit(io.Address, MemoryType.Register);
			}

			io.Value = memory.Value;
		}

		public void UpdateName ()
		{
			memory.Name = io.Name;
		}

		public void Reset ()
		{
			memory.Reset();
		}
	}

	/// <summary>
	/// Float counterpart of BitInputPair: uses a Coil slot, and the value flows from IO to memory.
	/// </summary>
	private class FloatInputPair
	{
		public FloatInput io;
		public MemoryFloat memory;

		public FloatInputPair (FloatInput io, MemoryFloat memory)
		{
			this.io = io;
			this.memory = memory;
		}

		public void Update ()
		{
			if (io.Address != -1 && io.Address != memory.Address)
			{
				memory.Reset();
				memory = MemoryMap.Instance.GetFloat(io.Address, MemoryType.Coil);
			}

			memory.Value = io.Value;
		}

		public void UpdateName ()
		{
			memory.Name = io.Name;
		}

		public void Reset ()
		{
			memory.Reset();
		}
	}

	/// <summary>
	/// Float counterpart of BitOutputPair: uses a Register slot, and the value flows from memory to
	/// IO.
	/// </summary>
	private class FloatOutputPair
	{
		public FloatOutput io;
		public MemoryFloat memory;

		public FloatOutputPair (FloatOutput io, MemoryFloat memory)
		{
			this.io = io;
			this.memory = memory;
		}

		public void Update ()
		{
			if (io.Address != -1 && io.Address != memory.Address)
			{
				memory.Reset();
				memory = MemoryMap.Instance.GetFloat(io.Address, MemoryType.Register);
			}

			io.Value = memory.Value;
		}

		public void UpdateName ()
		{
			memory.Name = io.Name;
		}

		public void Reset ()
		{
			memory.Reset();
		}
	}

	/// <summary>
	/// Int counterpart of BitInputPair: uses a Coil slot, and the value flows from IO to memory.
	/// </summary>
	private class IntInputPair
	{
		public IntInput io;
		public MemoryInt memory;

		public IntInputPair (IntInput io, MemoryInt memory)
		{
			this.io = io;
			this.memory = memory;
		}

		public void Update ()
		{		
			if (io.Address != -1 && io.Address != memory.Address)
			{
				memory.Reset();
				memory = MemoryMap.Instance.GetInt(io.Address, MemoryType.Coil);
			}
		
			memory.Value = io.Value;
		}

		public void UpdateName ()
		{
			memory.Name = io.Name;
		}

		public void Reset ()
		{
			memory.Reset();
		}
	}

	/// <summary>
	/// Int counterpart of BitOutputPair: uses a Register slot, and the value flows from memory to
	/// IO.
	/// </summary>
	private class IntOutputPair
	{
		public IntOutput io;
		public MemoryInt memory;

		public IntOutputPair (IntOutput io, MemoryInt memory)
		{
			this.io = io;
			this.memory = memory;
		}

		public void Update ()
		{
			if (io.Address != -1 && io.Address != memory.Address)
			{
				memory.Reset();
				memory = MemoryMap.Instance.GetInt(io.Address, MemoryType.Register);
			}

			io.Value = memory.Value;
		}

		public void UpdateName ()
		{
			memory.Name = io.Name;
		}

		public void Reset ()
		{
			memory.Reset();
		}
	}
}
