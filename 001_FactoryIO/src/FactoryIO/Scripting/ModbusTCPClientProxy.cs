using UnityEngine;



namespace FactoryIO.Scripting
{
	public class ModbusTCPClientProxy : GenericDriverProxy
	{
		private ModbusTCPClientDriver _driver;

		internal ModbusTCPClientProxy(ModbusTCPClientDriver driver) : base(driver)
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

		internal bool read_coils
		{
			get
			{
				return this._driver.ToReadCoils;
			}
			set
			{
				this._driver.ToReadCoils = value;
			}
		}

		internal bool read_holding_registers
		{
			get
			{
				return this._driver.ToReadHoldingRegisters;
			}
			set
			{
				this._driver.ToReadHoldingRegisters = value;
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

		public string ip_address
		{
			get
			{
				return this._driver.IPAddress;
			}
			set
			{
				this._driver.IPAddress = value;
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
