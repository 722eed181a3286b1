using System.Collections.Generic;
using ControlIO.Engine;
using UnityEngine;

/// <summary>
/// The alternative IPC driver: mirrors every point of the DriverManager into the ControlIO.Engine memory map for
/// external programs that use that map. Inputs are written to the coil at the point's address, outputs are read from
/// the register at that address, and names are written with them. Runs only with a valid licence that unlocks it.
/// </summary>
public class ControlIO2Driver : DriverBase
{
	public override string DriverName
	{
		get { return "ControlIO2"; }
	}

	public override bool IsServer
	{
		get { return false; }
	}

	private readonly Dictionary<PointIO, Mirror> mirrors = new Dictionary<PointIO, Mirror>();

	protected override void Awake ()
	{
		base.Awake();

		// Names in the memory map are set from the simulation side.
		MemoryMap.Instance.NamesWriteOnly = true;
	}

	protected override void OnEnable ()
	{
		base.OnEnable();

		DriverManager.Instance.OnBitIOAdded += OnPointAdded;
		DriverManager.Instance.OnBitIORemoved += OnPointRemoved;
		DriverManager.Instance.OnFloatIOAdded += OnPointAdded;
		DriverManager.Instance.OnFloatIORemoved += OnPointRemoved;
		DriverManager.Instance.OnIntIOAdded += OnPointAdded;
		DriverManager.Instance.OnIntIORemoved += OnPointRemoved;

		foreach (PointIO io in DriverManager.Instance.GetAllPoints())
		{
			OnPointAdded(io);
		}
	}

	protected override void OnDisable ()
	{
		DriverManager.Instance.OnBitIOAdded -= OnPointAdded;
		DriverManager.Instance.OnBitIORemoved -= OnPointRemoved;
		DriverManager.Instance.OnFloatIOAdded -= OnPointAdded;
		DriverManager.Instance.OnFloatIORemoved -= OnPointRemoved;
		DriverManager.Instance.OnIntIOAdded -= OnPointAdded;
		DriverManager.Instance.OnIntIORemoved -= OnPointRemoved;

		// The memories are set back to defaults, so no address keeps the last mirrored value.
		foreach (Mirror mirror in mirrors.Values)
		{
			mirror.memory.Reset();
		}

		mirrors.Clear();

		MemoryMap.Instance.Update();

		base.OnDisable();
	}

	/// <summary>
	/// A point with no address is not mirrored; a point already mirrored keeps its memory.
	/// </summary>
	private void OnPointAdded (PointIO io)
	{
		if (io.Address < 0 || mirrors.ContainsKey(io))
		{
			return;
		}

		var mirror = new Mirror(io);
		mirror.Bind();
		mirrors.Add(io, mirror);
	}

	private void OnPointRemoved (PointIO io)
	{
		if (mirrors.TryGetValue(io, out Mirror mirror))
		{
			mirrors.Remove(io);
			mirror.memory.Reset();
		}
	}

	protected override void OnIONamesChanged ()
	{
		base.OnIONamesChanged();

		foreach (Mirror mirror in mirrors.Values)
		{
			mirror.memory.Name = mirror.io.Name ?? string.Empty;
		}
	}

	protected override void UpdateIO ()
	{
		base.UpdateIO();

		if (!_license.Data.Valid || !Application.genuine || !_license.AltMemoryMapUnlocked)
		{
			return;
		}

		Exchange();
	}

	/// <summary>
	/// Syncs every mirrored point with its memory, then shares the map with the other programs.
	/// </summary>
	private void Exchange ()
	{
		foreach (Mirror mirror in mirrors.Values)
		{
			mirror.Update();
		}

		// Once per step, after every point has synced.
		MemoryMap.Instance.Update();
	}

	/// <summary>
	/// One point and its memory: a coil for an input, a register for an output.
	/// </summary>
	private class Mirror
	{
		public readonly PointIO io;
		public Memory memory;

		public Mirror (PointIO io)
		{
			this.io = io;
		}

		private bool IsInput
		{
			get { return io.MemoryType == EngineIO.MemoryType.Input; }
		}

		/// <summary>
		/// Takes the memory at the point's address, setting the one it leaves back to defaults.
		/// </summary>
		public void Bind ()
		{
			memory?.Reset();

			MemoryType area = IsInput ? MemoryType.Coil : MemoryType.Register;

			switch (io.Type)
			{
				case PointIO.DataType.Bit:
					memory = MemoryMap.Instance.GetBit(io.Address, area);
					break;

				case PointIO.DataType.Float:
					memory = MemoryMap.Instance.GetFloat(io.Address, area);
					break;

				default:
					memory = MemoryMap.Instance.GetInt(io.Address, area);
					break;
			}

			memory.Name = io.Name ?? string.Empty;
		}

		public void Update ()
		{
			if (io.Address != -1 && io.Address != memory.Address)
			{
				Bind();
			}

			switch (memory)
			{
				case MemoryBit bit:
					if (IsInput)
						bit.Value = ((BitIO)io).Value;
					else
						((BitIO)io).Value = bit.Value;
					break;

				case MemoryFloat number:
					if (IsInput)
						number.Value = ((FloatIO)io).Value;
					else
						((FloatIO)io).Value = number.Value;
					break;

				case MemoryInt integer:
					if (IsInput)
						integer.Value = ((IntIO)io).Value;
					else
						((IntIO)io).Value = integer.Value;
					break;
			}
		}
	}
}
