namespace FactoryIO.Scripting
{
	/// <summary>
	/// Scripting face of an Allen-Bradley driver: the controller's address and path, and the tag prefixes and data
	/// of each point group.
	/// </summary>
	public class AllenBradleyProxy : GenericDriverProxy
	{
		private AllenBradleyDriver _driver;

		internal AllenBradleyProxy(AllenBradleyDriver driver) : base(driver)
		{
			this._driver = driver;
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

		public string cip_path
		{
			get
			{
				return this._driver.CIPPath;
			}
			set
			{
				this._driver.CIPPath = value;
			}
		}

		internal string bit_input_prefix
		{
			get
			{
				return this._driver.BitInputPrefix;
			}
			set
			{
				this._driver.BitInputPrefix = value;
			}
		}

		internal string bit_output_prefix
		{
			get
			{
				return this._driver.BitOutputPrefix;
			}
			set
			{
				this._driver.BitOutputPrefix = value;
			}
		}

		internal string float_input_prefix
		{
			get
			{
				return this._driver.FloatInputPrefix;
			}
			set
			{
				this._driver.FloatInputPrefix = value;
			}
		}

		internal string float_output_prefix
		{
			get
			{
				return this._driver.FloatOutputPrefix;
			}
			set
			{
				this._driver.FloatOutputPrefix = value;
			}
		}

		internal string int_input_prefix
		{
			get
			{
				return this._driver.IntInputPrefix;
			}
			set
			{
				this._driver.IntInputPrefix = value;
			}
		}

		internal string int_output_prefix
		{
			get
			{
				return this._driver.IntOutputPrefix;
			}
			set
			{
				this._driver.IntOutputPrefix = value;
			}
		}

		internal AllenBradleyRPCClient.DataChunk<bool> bit_input_data
		{
			get
			{
				return this._driver.BitInputData;
			}
		}

		internal AllenBradleyRPCClient.DataChunk<bool> bit_output_data
		{
			get
			{
				return this._driver.BitOutputData;
			}
		}

		internal AllenBradleyRPCClient.DataChunk<float> float_input_data
		{
			get
			{
				return this._driver.FloatInputData;
			}
		}

		internal AllenBradleyRPCClient.DataChunk<float> float_output_data
		{
			get
			{
				return this._driver.FloatOutputData;
			}
		}

		internal AllenBradleyRPCClient.DataChunk<int> int_input_data
		{
			get
			{
				return this._driver.IntInputData;
			}
		}

		internal AllenBradleyRPCClient.DataChunk<int> int_output_data
		{
			get
			{
				return this._driver.IntOutputData;
			}
		}
	}
}
