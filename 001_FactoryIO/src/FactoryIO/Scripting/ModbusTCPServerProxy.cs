using UnityEngine;
using System.Collections.Generic;



namespace FactoryIO.Scripting
{
	public class ModbusTCPServerProxy : GenericDriverProxy
	{
		private ModbusTCPServerDriver _driver;

		internal ModbusTCPServerProxy(ModbusTCPServerDriver driver) : base(driver)
		{
			this._driver = driver;
		}

		internal float clamp_scale(float value)
		{
			return this._driver.ClampScale(value);
		}

		internal int clamp_port(int value)
		{
			return this._driver.ClampPort(value);
		}

		internal float scale_factor
		{
			get
			{
				return this._driver.ScaleFactor;
			}
			set
			{
				this._driver.ScaleFactor = value;
			}
		}

		internal string local_ip
		{
			get
			{
				return this._driver.LocalIP;
			}
		}

		internal string dns
		{
			get
			{
				return this._driver.DNS;
			}
		}

		internal bool read_input_discretes
		{
			get
			{
				return this._driver.ToReadInputDiscretes;
			}
			set
			{
				this._driver.ToReadInputDiscretes = value;
			}
		}

		internal bool write_coils
		{
			get
			{
				return this._driver.ToWriteCoils;
			}
			set
			{
				this._driver.ToWriteCoils = value;
			}
		}

		internal bool read_input_registers
		{
			get
			{
				return this._driver.ToReadInputRegisters;
			}
			set
			{
				this._driver.ToReadInputRegisters = value;
			}
		}

		internal bool write_holding_registers
		{
			get
			{
				return this._driver.ToWriteHoldingRegisters;
			}
			set
			{
				this._driver.ToWriteHoldingRegisters = value;
			}
		}

		public int port
		{
			get
			{
				return this._driver.Port;
			}
			set
			{
				this._driver.Port = value;
			}
		}

		internal List<string> get_all_active_network_adapter()
		{
			return NetworkUtils.GetActiveInterfaceDescriptions();
		}

		public string network_adapter
		{
			get
			{
				return this._driver.NetworkAdapter;
			}
			set
			{
				this._driver.NetworkAdapter = value;
			}
		}

		public int slave_id
		{
			get
			{
				return this._driver.SlaveID;
			}
			set
			{
				this._driver.SlaveID = (byte)value;
			}
		}
	}
}
