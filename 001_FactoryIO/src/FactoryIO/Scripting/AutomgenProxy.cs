using UnityEngine;
using Grpc.Core;
using static DriverManager;



namespace FactoryIO.Scripting
{
	public class AutomgenProxy : GenericDriverProxy
	{
		private AutomgenDriver _driver;

		internal AutomgenProxy(AutomgenDriver driver) : base(driver)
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
	}
}
