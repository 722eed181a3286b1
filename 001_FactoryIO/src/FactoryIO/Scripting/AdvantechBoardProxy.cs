using System;



namespace FactoryIO.Scripting
{
	/// <summary>
	/// Scripting face of one Advantech board: the device it opens, its connection and its inversion flags.
	/// </summary>
	public class AdvantechBoardProxy
	{
		private AdvantechBoard _board;

		internal AdvantechBoardProxy(AdvantechBoard board)
		{
			this._board = board;
		}

		internal AdvantechBoard AdvantechBoard
		{
			get
			{
				return this._board;
			}
		}

		internal void register_in_device_list_changed(AdvantechBoard.AdvantechHandler handler)
		{
			this._board.DevicesListChanged += handler;
		}

		internal void unregister_from_device_list_changed(AdvantechBoard.AdvantechHandler handler)
		{
			this._board.DevicesListChanged -= handler;
		}

		internal void connect()
		{
			this._board.Connect();
		}

		internal void disconnect()
		{
			this._board.OnDisable();
		}

		internal bool is_connected
		{
			get
			{
				return this._board.IsConnected;
			}
		}

		internal bool has_error
		{
			get
			{
				return this._board.HasError;
			}
		}

		internal int device_number
		{
			get
			{
				return this._board.DeviceNumber;
			}
		}

		internal int[] get_available_devices_device_numbers()
		{
			return this._board.GetAvailableDevicesDeviceNumbers();
		}

		/// <summary>
		/// The board's device in the list of available devices; -1 when it is not there.
		/// </summary>
		internal int get_device_number_index()
		{
			return Array.IndexOf(this._board.GetAvailableDevicesDeviceNumbers(), this._board.DeviceNumber);
		}

		/// <summary>
		/// Chooses the device at that index of the available devices; an index outside the list chooses none (-1).
		/// </summary>
		internal void set_device_number_index(int index)
		{
			int[] deviceNumbers = this._board.GetAvailableDevicesDeviceNumbers();

			this._board.DeviceNumber = (index >= 0 && index < deviceNumbers.Length) ? deviceNumbers[index] : -1;
		}

		internal bool invert_bit_inputs
		{
			get
			{
				return this._board.InvertBitInputs;
			}
			set
			{
				this._board.InvertBitInputs = value;
			}
		}

		internal bool invert_bit_outputs
		{
			get
			{
				return this._board.InvertBitOutputs;
			}
			set
			{
				this._board.InvertBitOutputs = value;
			}
		}
	}
}
