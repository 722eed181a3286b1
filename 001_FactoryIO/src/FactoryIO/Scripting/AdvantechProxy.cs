namespace FactoryIO.Scripting
{
	/// <summary>
	/// Scripting face of an Advantech board driver: its boards and the device numbers they hold.
	/// </summary>
	public class AdvantechProxy : GenericDriverProxy
	{
		private AdvantechDriver _driver;

		internal AdvantechProxy(AdvantechDriver driver) : base(driver)
		{
			this._driver = driver;
		}

		internal int board_count
		{
			get
			{
				return this._driver.BoardsList.Count;
			}
			set
			{
				this._driver.SetBoardCount(value);
			}
		}

		internal AdvantechBoard get_board(int index)
		{
			return this._driver.BoardsList[index];
		}

		/// <summary>
		/// True when a connected board, of either model, holds the device.
		/// </summary>
		internal bool is_device_number_in_use(int device_number)
		{
			return Advantech4750Board.UsedBoards.Contains(device_number) || Advantech4704Board.UsedBoards.Contains(device_number);
		}
	}
}
