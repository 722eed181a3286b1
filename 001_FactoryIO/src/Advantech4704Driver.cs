/*
 * Keeps a list of Advantech4704Board instances for one driver. SetBoardCount grows or shrinks the
 * list, recomputes the driver's total bit and float counts, and gives each board its default
 * device index and its slice of the shared IO arrays. ConfigPointIOCountLimits bounds those counts
 * by maxBoardCount, and ToCommandLines writes the auto-connect setting as a configuration line.
 */
using UnityEngine;
using System.Text;

using System;

/// <summary>
/// This class helps to keep track of possible Advantech 4704 board connections and properties.
/// </summary>
public class Advantech4704Driver : AdvantechDriver
{
    #region Public properties

    /// <summary>
    /// Boards append this name to $DW_DRIVER_ to build the localization key for their log lines and
    /// messages.
    /// </summary>
    public override string DriverName
    {
        get
        {
            return "Advantech4704";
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
        // Counts outside 0..maxBoardCount are clamped. Boards are added or taken off the end one
        // at a time, and a removed board is disabled before its worker events are detached.
        int count = Mathf.Clamp(boardCount, 0, maxBoardCount);

        while (count != BoardsList.Count)
        {
            if (count > BoardsList.Count)
            {
                // Increase count (list length)
                Advantech4704Board board = new Advantech4704Board(this, _console);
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

        BitInputCount = Advantech4704Board.BitInputCount * BoardsList.Count;
        BitOutputCount = Advantech4704Board.BitOutputCount * BoardsList.Count;

        FloatInputCount = Advantech4704Board.FloatInputCount * BoardsList.Count;
        FloatOutputCount = Advantech4704Board.FloatOutputCount * BoardsList.Count;

        // Example with three boards: the totals are 24 bits each way, 6 float inputs and 24 float
        // outputs. The third board gets bit offsets 16, FloatInputOffset 4 and FloatOutputOffset
        // 16. A connected board is disconnected through OnDisable before its offsets change.
        Advantech4704Board deviceBoard;
        for (int i = 0; i < BoardsList.Count; i++)
        {
            deviceBoard = (Advantech4704Board)BoardsList[i];
            deviceBoard.DefaultDeviceNumberIndex = i;

            if (deviceBoard.IsConnected)
            {
                deviceBoard.OnDisable();
            }

            deviceBoard.BitInputOffset = i * Advantech4704Board.BitInputCount;
            deviceBoard.BitOutputOffset = i * Advantech4704Board.BitOutputCount;

            deviceBoard.FloatInputOffset = i * Advantech4704Board.FloatInputCount;
            deviceBoard.FloatOutputOffset = i * Advantech4704Board.FloatOutputCount;
        }
    }

    protected override void ConfigPointIOCountLimits()
    {
        base.ConfigPointIOCountLimits();

        // The lower limits are zero, and the upper limits are one board's count times
        // maxBoardCount.
        minBitInputCount = 0 * 0;
        maxBitInputCount = Advantech4704Board.BitInputCount * maxBoardCount;
        minBitOutputCount = 0 * 0;
        maxBitOutputCount = Advantech4704Board.BitOutputCount * maxBoardCount;

        minFloatInputCount = 0 * 0;
        maxFloatInputCount = Advantech4704Board.FloatInputCount * maxBoardCount;
        minFloatOutputCount = 0 * 0;
        maxFloatOutputCount = Advantech4704Board.FloatOutputCount * maxBoardCount;
    }

    public override void ToCommandLines(StringBuilder sb)
    {
        sb.AppendLine(string.Format("drivers.advantech_4704.auto_connect = {0}", AutoConnect.ToString()));
    }

    #endregion
}
