/*
 * Base driver for Advantech boards that owns a list of board objects and passes the Unity
 * lifecycle and connection calls on to each of them. Each UpdateIO gives every board the current
 * license state, runs it, and marks the driver connected only when the list has at least one board
 * and every board reports connected. The number of boards is set through the virtual
 * SetBoardCount. Saving writes that count along with each board's inversion flags. Loading sets
 * the count before the flags, so the board list has entries to receive them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public abstract class AdvantechDriver : GenericDriver
{
    public static int maxBoardCount = 4;

    /// <summary>
    /// Rebuilt on every Update as a snapshot of each board's DeviceNumber, in the same order as
    /// BoardsList.
    /// </summary>
    public int[] testDviceNumber;
    #region GenericDriver

    protected override void Awake()
    {
        // Created before base.Awake so that any override reached from the base setup finds a list
        // rather than null.
        BoardsList = new List<AdvantechBoard>();

        base.Awake();

        // Set after base.Awake, so this value is the one that stands when setup ends.
        EnableConnect = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        for (int c = 0; c < BoardsList.Count; c++)
        {
            BoardsList[c].OnEnable();
        }
    }

    protected override void OnDisable()
    {
        for (int c = 0; c < BoardsList.Count; c++)
        {
            BoardsList[c].OnDisable();
        }
    }

    protected override void Update()
    {
        base.Update();

        testDviceNumber = new int[BoardsList.Count];
        for (int c = 0; c < BoardsList.Count; c++)
        {
            testDviceNumber[c] = BoardsList[c].DeviceNumber;
        }
    }

    protected override void UpdateIO()
    {
        base.UpdateIO();

        // Starting from Count > 0 means an empty list leaves the driver disconnected. The &= below
        // keeps it true only while every board is connected: with three boards and the second one
        // offline, the result is false.
        bool allConnected = BoardsList.Count > 0;

        for (int c = 0; c < BoardsList.Count; c++)
        {
            // Recomputed on every cycle, so a change in the license or unlock state reaches the
            // boards on the next UpdateIO.
            BoardsList[c].SetHasLicense(_license.Data.Valid && Application.genuine && CheckLicenseUnlocked());
            BoardsList[c].Execute();

            allConnected &= BoardsList[c].IsConnected;
        }

        Connected = allConnected;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // All boards are disabled before any is destroyed. The list is then cleared so later loops
        // see zero boards.
        for (int c = 0; c < BoardsList.Count; c++)
        {
            BoardsList[c].OnDisable();
        }

        for (int c = 0; c < BoardsList.Count; c++)
        {
            BoardsList[c].OnDestroy();
        }

        BoardsList.Clear();
    }

    public override void Connect()
    {
        base.Connect();

        for (int c = 0; c < BoardsList.Count; c++)
        {
            BoardsList[c].Connect();
        }
    }

    public override void Disconnect()
    {
        base.Disconnect();
        // Reuses OnDisable to disable each board after the base disconnect.
        OnDisable();
    }

    #endregion

    #region Private Methods

    protected bool CheckLicenseUnlocked()
    {
        return (_license.Advantech4704and4750DriverUnlocked);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Empty here, so the board list changes size only when a subclass overrides this.
    /// </summary>
    public virtual void SetBoardCount(int boardCount) { }

    public override void ResetProperties()
    {
        base.ResetProperties();

        for (int c = 0; c < BoardsList.Count; c++)
        {
            BoardsList[c].InvertBitInputs = false;
            BoardsList[c].InvertBitOutputs = false;
        }
    }

    public override void ResetPointIOCount()
    {
        base.ResetPointIOCount();
        // After the base reset, the driver returns to a single board.
        SetBoardCount(1);
    }

    #endregion

    #region Deserialization and Serialization

    protected override void DoSerialization(XmlWriter writer)
    {
        base.DoSerialization(writer);

        writer.WriteStartElement("Properties");
        {
            // Produces, for example, Properties BoardCount="2" with two Board children that each
            // carry InvertBitInputs and InvertBitOutputs as True or False.
            writer.WriteAttributeString("BoardCount", BoardsList.Count.ToString());

            foreach (AdvantechBoard advBoard in BoardsList)
            {
                writer.WriteStartElement("Board");
                {
                    writer.WriteAttributeString("InvertBitInputs", advBoard.InvertBitInputs.ToString());
                    writer.WriteAttributeString("InvertBitOutputs", advBoard.InvertBitOutputs.ToString());
                }
                writer.WriteEndElement();
            }
        }
        writer.WriteEndElement();
    }

    protected override void DoDeserialization(XmlNode node, Version version)
    {
        base.DoDeserialization(node, version);

        XmlNode props = node.SelectSingleNode("Properties");
        if (props != null)
        {
            // The count is applied first so BoardsList has entries before the loop indexes it. A
            // missing or non-numeric BoardCount makes this line throw.
            SetBoardCount(int.Parse(props.Attributes["BoardCount"].Value));

            XmlNodeList boardsList = props.SelectNodes("Board");

            for (int c = 0; c < boardsList.Count; c++)
            {
                BoardsList[c].InvertBitInputs = bool.Parse(boardsList[c].Attributes["InvertBitInputs"].Value);
                BoardsList[c].InvertBitOutputs = bool.Parse(boardsList[c].Attributes["InvertBitOutputs"].Value);
            }
        }
    }

    #endregion

    public List<AdvantechBoard> BoardsList { get; private set; }
}
