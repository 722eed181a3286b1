using System;
using UnityEngine;


using static S7PLCSIMDriver;
using static DriverManager;



namespace FactoryIO.Scripting
{
	public class S7PLCSIMProxy : GenericDriverProxy
	{
		private S7PLCSIMDriver _driver;

		internal S7PLCSIMProxy(S7PLCSIMDriver driver) : base(driver)
		{
			this._driver = driver;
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

		public int connection_timeout
		{
			get
			{
				return (int)this._driver.ConnectionTimeout;
			}
			set
			{
				this._driver.ConnectionTimeout = (uint)value;
			}
		}

		public string instance_name
		{
			get
			{
				return this._driver.InstanceName;
			}
			set
			{
				this._driver.InstanceName = value;
			}
		}

		internal bool use_words
		{
			get
			{
				return this._driver.UseWords;
			}
			set
			{
				this._driver.UseWords = value;
			}
		}
	}
}
