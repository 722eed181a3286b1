using System;
using UnityEngine;


using static SiemensS7300S7400Driver;
using static DriverManager;



namespace FactoryIO.Scripting
{
	public class SiemensS7300S7400Proxy : SiemensS7Proxy
	{
		private SiemensS7300S7400Driver _driver;

		internal SiemensS7300S7400Proxy(SiemensS7300S7400Driver driver) : base(driver)
		{
			this._driver = driver;
		}

		internal int clamp_rack(int value)
		{
			return this._driver.ClampRack(value);
		}

		internal int clamp_slot(int value)
		{
			return this._driver.ClampSlot(value);
		}

		public int plc_type
		{
			get
			{
				return (int)this._driver.Type;
			}
			set
			{
				this._driver.Type = (PLCType)value;
			}
		}

		internal bool write_discrete_to_variable_memory
		{
			get
			{
				return this._driver.WriteDiscreteToVariableMemory;
			}
			set
			{
				this._driver.WriteDiscreteToVariableMemory = value;
			}
		}

		internal bool write_numeric_to_variable_memory
		{
			get
			{
				return this._driver.WriteNumericToVariableMemory;
			}
			set
			{
				this._driver.WriteNumericToVariableMemory = value;
			}
		}

		public int rack
		{
			get
			{
				return this._driver.Rack;
			}
			set
			{
				this._driver.Rack = value;
			}
		}

		public int slot
		{
			get
			{
				return this._driver.Slot;
			}
			set
			{
				this._driver.Slot = value;
			}
		}
	}
}
