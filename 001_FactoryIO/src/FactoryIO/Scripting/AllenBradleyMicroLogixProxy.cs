namespace FactoryIO.Scripting
{
	/// <summary>
	/// Scripting face of the MicroLogix driver: adds the controller model and its firmware generation.
	/// </summary>
	public class AllenBradleyMicroLogixProxy : AllenBradleyProxy
	{
		private AllenBradleyMicroLogixDriver _driver;

		internal AllenBradleyMicroLogixProxy(AllenBradleyMicroLogixDriver driver) : base(driver)
		{
			this._driver = driver;
		}

		/// <summary>
		/// The model as its number in AllenBradleyMicroLogixDriver.Model.
		/// </summary>
		public int plc_model
		{
			get
			{
				return (int)this._driver.PLCModel;
			}
			set
			{
				this._driver.PLCModel = (AllenBradleyMicroLogixDriver.Model)value;
			}
		}

		public bool firmware_3_or_earlier
		{
			get
			{
				return this._driver.Firmware3OrEarlier;
			}
			set
			{
				this._driver.Firmware3OrEarlier = value;
			}
		}
	}
}
