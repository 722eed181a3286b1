using UnityEngine;


using static SiemensS7Driver;
using static DriverManager;



namespace FactoryIO.Scripting
{
	public class SiemensS7Proxy : SiemensProxy
	{
		private SiemensS7Driver _driver;

		internal SiemensS7Proxy(SiemensS7Driver driver) : base(driver)
		{
			this._driver = driver;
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
