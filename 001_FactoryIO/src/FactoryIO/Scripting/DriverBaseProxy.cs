using UnityEngine;


using static DriverManager;



namespace FactoryIO.Scripting
{
	public abstract class DriverBaseProxy
	{
		private DriverBase _driver;

		internal DriverBaseProxy(DriverBase driver)
		{
			this._driver = driver;
		}

		internal virtual void reset()
		{
			this._driver.ResetProperties();
		}

		internal virtual void clear()
		{
			this._driver.Clear();
		}

		internal virtual void connect()
		{
		}

		internal virtual void disconnect()
		{
		}

		internal bool connected
		{
			get
			{
                return this._driver.Connected;
			}
		}

		internal bool started
		{
			get
			{
				return this._driver.Started;
			}
		}

		internal bool is_connecting
		{
			get
			{
				return this._driver.IsConnecting;
			}
		}

		internal string name
		{
			get
			{
				return this._driver.DriverName;
			}
		}

		internal bool enable_connect
		{
			get
			{
				return this._driver.EnableConnect;
			}
		}

        internal bool is_server
		{
			get
			{
				return this._driver.IsServer;
			}
		}

		internal bool has_error
		{
			get
			{
				return this._driver.HasError;
			}
		}

		public bool auto_connect
		{
			get
			{
				return this._driver.AutoConnect;
			}
			set
			{
				this._driver.AutoConnect = value;
			}
		}
	}
}
