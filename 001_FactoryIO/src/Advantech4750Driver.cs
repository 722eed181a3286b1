/*
 * Keeps the list of Advantech4750Board instances in step with the requested board count. It gives
 * each board its default device index and its 16-bit slice of the driver's bit arrays; no float
 * counts are set. It also reports the digital count limits and writes the auto-connect command
 * line.
 */
using System.Text;

using UnityEngine;
using System;

/// <summary>
/// This class helps to keep track of possible Advantech 4750 board connections and properties.
/// </summary>
public class Advantech4750Driver : AdvantechDriver
{
    #region Public properties

    public override string DriverName
    {
        get
        {
            return "Advantech4750";
        }
    }

    public override bool IsServer
    {
        get
        {
            return false;
        }
    }

    #endregion

    #region Non-public methods

    public override void SetBoardCount(int boardCount)
    {
        // Clamped to 0..maxBoardCount. Removed boards come off the end and are disabled before
        // their worker events are detached.
        int count = Mathf.Clamp(boardCount, 0, maxBoardCount);

        while (count != BoardsList.Count)
        {
            if (count > BoardsList.Count)
            {
                // Increase count (list length)
                Advantech4750Board board = new Advantech4750Board(this, _console);
                BoardsList.Add(board);
            }
            else
            {
                // Decrease count (list length)
                AdvantechBoard lastBoard = BoardsList[BoardsList.Count - 1];
                lastBoard.OnDisable();
                lastBoard.OnDestroy();
                BoardsList.Remove(lastBoard);
            }
        }

        BitInputCount = Advantech4750Board.bitInputCount * BoardsList.Count;
        BitOutputCount = Advantech4750Board.bitOutputCount * BoardsList.Count;

        // Example: with two boards the totals are 32 bits each way, and the second board gets bit
        // offsets of 16. A connected board is disconnected through OnDisable before its offsets
        // change.
        Advantech4750Board deviceBoard;
        for (int i = 0; i < BoardsList.Count; i++)
        {
            deviceBoard = (Advantech4750Board)BoardsList[i];
            deviceBoard.DefaultDeviceNumberIndex = i;

            if (deviceBoard.IsConnected)
            {
                deviceBoard.OnDisable();
            }

            deviceBoard.BitInputOffset = i * Advantech4750Board.bitInputCount;
            deviceBoard.BitOutputOffset = i * Advantech4750Board.bitOutputCount;
        }
    }

    protected override void ConfigPointIOCountLimits()
    {
        base.ConfigPointIOCountLimits();

        // The minimums are zero, and the maximums are 16 bits times maxBoardCount.
        minBitInputCount = 0 * 0;
        maxBitInputCount = Advantech4750Board.bitInputCount * maxBoardCount;
        minBitOutputCount = 0 * 0;
        maxBitOutputCount = Advantech4750Board.bitOutputCount * maxBoardCount;
    }

    public override void ToCommandLines(StringBuilder sb)
    {
        sb.AppendLine(string.Format("drivers.advantech_4750.auto_connect = {0}", AutoConnect.ToString()));
    }

    #endregion
}
