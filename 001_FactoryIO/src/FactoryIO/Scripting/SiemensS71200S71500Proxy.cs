using System;


using static SiemensS71200S71500Driver;
using static DriverManager;



namespace FactoryIO.Scripting
{
	public class SiemensS71200S71500Proxy : SiemensS7Proxy
	{
		private SiemensS71200S71500Driver _driver;

		internal SiemensS71200S71500Proxy(SiemensS71200S71500Driver driver) : base(driver)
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
	}
}
