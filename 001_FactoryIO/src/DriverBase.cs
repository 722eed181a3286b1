using System;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// Base of every driver component on the drivers object. It holds the connection state that the driver window and the
/// scripting proxies show, runs the driver's IO exchange once per physics step while the driver is enabled, and saves
/// and loads the driver's settings as one element, named after the driver, inside the scene's Drivers element.
/// </summary>
public abstract class DriverBase : MonoBehaviour
{
    protected FactoryIO.Scripting.License _license;
    protected Console _console;

    private DriverManager _driverManager;

    private bool _connected;
    private bool _started;
    private bool _isConnecting;
    private bool _enableConnect;
    private bool _hasError;

    /// <summary>
    /// Names the driver's element in the saved scene and its "$DW_DRIVER_" localisation key.
    /// </summary>
    public abstract string DriverName { get; }

    public abstract bool IsServer { get; }

    public bool Connected
    {
        get { return _connected; }
        protected set { SetStatus(ref _connected, value); }
    }

    public bool Started
    {
        get { return _started; }
        protected set { SetStatus(ref _started, value); }
    }

    public bool IsConnecting
    {
        get { return _isConnecting; }
        protected set { SetStatus(ref _isConnecting, value); }
    }

    public bool EnableConnect
    {
        get { return _enableConnect; }
        protected set { SetStatus(ref _enableConnect, value); }
    }

    public bool HasError
    {
        get { return _hasError; }
        protected set { SetStatus(ref _hasError, value); }
    }

    public bool AutoConnect { get; set; }

    /// <summary>
    /// Status changes can come from worker threads; the manager only raises its event on the next frame.
    /// </summary>
    private void SetStatus(ref bool field, bool value)
    {
        if (field == value)
            return;

        field = value;

        if (_driverManager != null)
            _driverManager.FireDriverStatusChanged();
    }

    protected virtual void Awake()
    {
        var scriptingObject = GameObject.FindWithTag("Scripting");

        _license = scriptingObject.GetComponent<FactoryIO.Scripting.License>();
        _console = scriptingObject.GetComponent<Console>();

        // The manager shares the drivers object; its events exist before its own Awake runs.
        _driverManager = GetComponent<DriverManager>();
        _driverManager.IONamesChanged += OnIONamesChanged;
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void OnDestroy()
    {
        if (_driverManager != null)
            _driverManager.IONamesChanged -= OnIONamesChanged;
    }

    protected virtual void Update()
    {
    }

    private void FixedUpdate()
    {
        UpdateIO();
    }

    /// <summary>
    /// The driver's exchange with its device or program, once per physics step while the driver is enabled.
    /// </summary>
    protected virtual void UpdateIO()
    {
    }

    protected virtual void OnIONamesChanged()
    {
    }

    public virtual void Clear()
    {
    }

    public virtual void ResetProperties()
    {
    }

    /// <summary>
    /// Appends the console lines that restore the driver's connection settings.
    /// </summary>
    public virtual void ToCommandLines(StringBuilder sb)
    {
    }

    public void Serialize(XmlWriter writer)
    {
        writer.WriteStartElement(DriverName);
        DoSerialization(writer);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Loads the driver's element of the Drivers node; a scene without it leaves the driver as it is.
    /// </summary>
    public virtual void Deserialize(XmlNode rootNode, Version version)
    {
        XmlNode node = rootNode.SelectSingleNode(DriverName);

        if (node == null)
            return;

        DoDeserialization(node, version);
    }

    protected virtual void DoSerialization(XmlWriter writer)
    {
    }

    protected virtual void DoDeserialization(XmlNode node, Version version)
    {
    }

    /// <summary>
    /// Shows the message to the user, titled with the driver's name.
    /// </summary>
    protected void ShowMessage(string message)
    {
        _driverManager.FireMessageSent(Localization.Get("$DW_DRIVER_" + DriverName), message, true);
    }

    protected void LogMessage(string message)
    {
        Debug.Log($"({Localization.Get("$DW_DRIVER_" + DriverName)}) {message}");
    }
}
