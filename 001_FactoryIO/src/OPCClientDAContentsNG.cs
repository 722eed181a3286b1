/*
 * Manages the OPC DA client driver window, building one input tag, output tag and socket row per
 * driver item and keeping them in step with the driver. ConfigChunks rebuilds the three parallel
 * lists and the chunk from driver.Items. ConfigMemories then binds each tag to the driver's point
 * IO at the same index. UpdateChunks rebuilds both when the item count changes, then refreshes
 * each socket's status and errors. Tag edits flow back through OnInputChanged and OnOutputChanged,
 * which pass the tag's index to the driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = System.Object;
using Debug = UnityEngine.Debug;
using Cysharp.Threading.Tasks;

public class OPCClientDAContentsNG : DriverContentsNG
{
    public GameObject opcSocketPrefab;
    
    public DriverWindowNG driverNG;
    public DWPropertiesWindowNG propsNG;
    
    List<DWTagItemNG> inputTagList = new List<DWTagItemNG>();
    List<DWTagItemNG> outputTagList = new List<DWTagItemNG>();
    List<DWOPCSocketNG> socketList = new List<DWOPCSocketNG>();
    
    OPCClientDAChunkNG chunk;
    OPCClientDriver driver;
    
    protected override void Awake()
    {
        base.Awake();
        
        driver = DriverManager.Instance.OPCClientDADriver;
        chunk = transform.Find("MainChunk").GetComponent<OPCClientDAChunkNG>();

        driverNG.PropertiesClicked();
        propsNG.Hide();
    }

    protected override async void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing happens only after the disconnect await completes, so the tag handlers
        // stay attached until then.
        await driver.DisconnectAsync(true);
        for (int i = 0; i < inputTagList.Count; i++)
            if (inputTagList[i])
                inputTagList[i].IOChanged -= OnInputChanged;
        for (int i = 0; i < outputTagList.Count; i++)
            if (outputTagList[i])
                outputTagList[i].IOChanged -= OnOutputChanged;

    }

    protected override void Update()
    {
        base.Update();
        chunk.Working = driver.Busy;
    }
    
    public override async void Connect()
    {
        await driver.ConnectAsync();
    }

    public override async void Disconnect()
    {
        await driver.DisconnectAsync(false);
    }

    public override void Clear()
    {
        driver.Clear();
        ConfigChunks();
        base.Clear();
    }
    
    protected void AddItemToChunk(OPCClientDAChunkNG chunk)
    {
        DWTagItemNG inputTag, outputTag;
        DWOPCSocketNG socket;
        chunk.AddPointTagItem(Context.inputDockedTagPrefab, Context.outputDockedTagPrefab, opcSocketPrefab,
            out inputTag, out outputTag, out socket);

        // Index is the list count before the add, so it equals the tag's position and the driver
        // point index; the third item added gets Index 2.
        inputTag.Index = inputTagList.Count;
        inputTag.docked = true;
        inputTag.IOChanged += OnInputChanged;
        inputTag.gameObject.AddComponent<MouseScrollUI>().scrollView = scrollView;
        inputTagList.Add(inputTag);

        outputTag.Index = outputTagList.Count;
        outputTag.docked = true;
        outputTag.IOChanged += OnOutputChanged;
        outputTag.gameObject.AddComponent<MouseScrollUI>().scrollView = scrollView;
        outputTagList.Add(outputTag);

        socketList.Add(socket);
    }

    public override void ConfigMemories()
    {
        // This indexes inputTagList by the driver's point array, so ConfigChunks must first have
        // built at least as many tags as the driver has input points.
        for (int i = 0; i < driver.InputPointIO.Length; i++)
        {
            inputTagList[i].Initialize(driver.InputPointIO[i], EngineIO.MemoryType.Input,
                PointIO.DataType.Bit | PointIO.DataType.Float | PointIO.DataType.Int);
        }

        for (int i = 0; i < driver.OutputPointIO.Length; i++)
        {
            outputTagList[i].Initialize(driver.OutputPointIO[i], EngineIO.MemoryType.Output,
                PointIO.DataType.Bit | PointIO.DataType.Float | PointIO.DataType.Int);
        }
    }

    public override void ConfigChunks()
    {
        // All three lists are cleared together so that index i in each one refers to driver item
        // i.
        inputTagList.Clear();
        outputTagList.Clear();
        socketList.Clear();
        chunk.ClearItems();

        for (int i = 0; i < driver.Items.Length; i++)
        {
            AddItemToChunk(chunk);
            // socketList[i] exists because AddItemToChunk has just appended it.
            socketList[i].Name = driver.Items[i].DisplayName;
        }
        
        // Called after the sockets are built, because the description counts socketList.
        UpdateProperties();
        chunk.Configurate();

        ScreenSizeChanged();
        SetupMouseScrollInColliders();
        transform.Find("PoweredByLabel").GetComponent<UILabel>().UpdateAnchors();
    }

    protected override void UpdateChunks()
    {
        base.UpdateChunks();

        // A change in item count triggers a full rebuild and rebinding before the per-item loop
        // indexes socketList.
        if (socketList.Count != driver.Items.Length)
        {
            ConfigChunks();
            ConfigMemories();
        }
           
        for (int i = 0; i < driver.Items.Length; i++)
        {
            var opcItem = driver.Items[i];
            socketList[i].SetStatus(opcItem.Status);

            socketList[i].IsInputOn = true;
            socketList[i].IsOutputOn = true;
            // InputPointIO and OutputPointIO are indexed per item, so both need at least
            // Items.Length entries; a null entry passes a null error instead.
            if (driver.InputPointIO[i] != null)
                socketList[i].SetInputError(driver.Items[i].InputError);
            else
                socketList[i].SetInputError(null); // Error disabled (uninitialized)
            if (driver.OutputPointIO[i] != null)
                socketList[i].SetOutputError(driver.Items[i].OutputError);
            else
                socketList[i].SetOutputError(null); // Error disabled (uninitialized)
        }
    }

    public override void UpdateProperties()
    {
        base.UpdateProperties();
        // With server "S" and 3 sockets this yields "S (3)", with no sockets just "S", and with no
        // server the localized not-defined text.
        var server = driver.CurrentServer == null ? Localization.Get("$DW_NOTDEFINED") : this.socketList.Count > 0 ?
            driver.CurrentServer.Name + String.Format(" ({0})", socketList.Count) : driver.CurrentServer.Name;
        chunk.Description = Localization.Get("$DW_Server") + ": " + server;
    }
    
    public virtual void OnInputChanged(DWTagItemNG inputTag)
    {
        driver.SetPointIOInput(inputTag.Index , inputTag.PointIO);
    }

    public virtual void OnOutputChanged(DWTagItemNG outputTag)
    {
        driver.SetPointIOOutput(outputTag.Index, outputTag.PointIO);
    }

    public override bool Connected
    {
        get { return driver.Connected; }
    }

    public override bool Started
    {
        get { return driver.Started; }
    }

    public override bool IsConnecting
    {
        get { return driver.IsConnecting; }
    }
    
    public override bool EnableConnect
    {
        get { return driver.EnableConnect; }
    }

    public override bool AutoConnect
    {
        get { return driver.AutoConnect; }
    }

    public override bool IsServer
    {
        // This client never acts as a server.
        get { return false; }
    }

    public override bool HasError
    {
        get { return driver.HasError; }
    }
}
