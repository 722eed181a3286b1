/*
 * Describes a USB-4750 board with 16 digital bits in each direction, which the inherited
 * AdvantechBoard logic exchanges as two bytes per read or write.
 */
using System.Collections.Generic;

using UnityEngine;
using System;

/// <summary>
/// This class handles the Advantech 4750 board connection and data exchange.
/// </summary>
public class Advantech4750Board : AdvantechBoard
{
    #region Public properties

    public const int bitInputCount = 8 * 2;
    public const int bitOutputCount = 8 * 2;

    /// <summary>
    /// FillProductID keeps only devices whose product id matches one of these two entries.
    /// </summary>
    protected override Automation.BDaq.ProductId[] AllowedProductIds { get; } =
        new Automation.BDaq.ProductId[] { Automation.BDaq.ProductId.BD_USB4750, (Automation.BDaq.ProductId)2138 };

    #endregion

    #region Non-public methods

    public Advantech4750Board(GenericDriver driver, Console console) : base(driver, console) { }

    protected override bool AddToUsedBoards(int deviceNumber)
    {
        if (UsedBoards.Contains(deviceNumber))
        {
            return false;
        }
        else
        {
            UsedBoards.Add(deviceNumber);
            return true;
        }
    }

    protected override bool RemoveFromUsedBoards(int deviceNumber)
    {
        if (UsedBoards.Contains(deviceNumber))
        {
            UsedBoards.Remove(deviceNumber);
            return true;
        }
        return false;
    }

    protected override bool UsedBoardsContains(int deviceNumber)
    {
        return UsedBoards.Contains(deviceNumber);
    }

    /// <summary>
    /// 16 bits per direction give two bytes each.
    /// </summary>
    protected override void ResetToReadWriteData()
    {
        _toReadByteData = new byte[bitOutputCount / 8];
        _toWriteByteData = new byte[bitInputCount / 8];
    }

    /// <summary>
    /// Shared by every Advantech4750Board and separate from the 4704 list, so each board type
    /// tracks its claimed device numbers on its own.
    /// </summary>
    public static List<int> UsedBoards = new List<int>();

    #endregion
}
