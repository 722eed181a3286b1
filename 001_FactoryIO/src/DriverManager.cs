/*
 * Connects the simulated scene to an external controller through one selectable driver component,
 * a Guid-keyed registry of bit, float and integer points, and eight built-in points. The license
 * decides which driver may be selected, and UpdateCurrentDriver turns the driver components on or
 * off to match. Each frame, Update writes the scene's run, pause and time-scale state into the
 * built-in inputs. It then applies the built-in outputs back to the scene and raises any UI events
 * that other methods queued through flags. Serialize and Deserialize save and restore the driver
 * choice, the built-in point keys and each listed driver's own settings under one "Drivers" XML
 * element.
 */
using EngineIO;
using FactoryIO.Scripting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Diagnostics;

public class DriverManager : MonoBehaviour
{
    /// <summary>
    /// Each single driver has its own bit, so a value can hold several drivers at once, and
    /// UpdateCurrentDriver tests membership with a bitwise AND. The combined members join two bits;
    /// for example, Advantech4704and4750 is 2 | 4 = 6, which enables both Advantech components.
    /// </summary>
    [Flags]
    public enum Driver
    {
        None = 0,

        Open = 1 << 0,
        Advantech4750 = 1 << 1,
        Advantech4704 = 1 << 2,
        Advantech4704and4750 = Advantech4704 | Advantech4750,
        DORRERIX = 1 << 3,
        Automgen = 1 << 4,
        ModbusTCPServer = 1 << 5,
        ModbusTCPClient = 1 << 6,
        SiemensLOGO0BA7TCP = 1 << 7,
        SiemensLOGO0BA8TCP = 1 << 8,
        SiemensLOGOTCP = SiemensLOGO0BA7TCP | SiemensLOGO0BA8TCP,
        SiemensS7300TCP = 1 << 9,
        SiemensS7400TCP = 1 << 10,
        SiemensS7300S7400TCP = SiemensS7300TCP | SiemensS7400TCP,
        SiemensS71200TCP = 1 << 11,
        SiemensS71500TCP = 1 << 12,
        SiemensS71200S71500TCP = SiemensS71200TCP | SiemensS71500TCP,
        SiemensS7PLCSIM = 1 << 13,
        OPCClientDA = 1 << 14,
        AllenBradleyLogix5000 = 1 << 15,
        AllenBradleyMicro800 = 1 << 16,
        AllenBradleyMicroLogix = 1 << 17,
        AllenBradleySLC5 = 1 << 18,
        ControlIO = 1 << 19
    }

    /// <summary>
    /// Raised from the CurrentDriver setter. The three events after it, and DriverMessageSent, are
    /// raised only from Update, after the matching Fire or Close method has set a flag.
    /// </summary>
    public FioEvent DriverChanged = new FioEvent();
    public FioEvent DriverStatusChanged = new FioEvent();
    public FioEvent IONamesChanged = new FioEvent();
    public FioEvent CloseDriverMessage = new FioEvent();
    public FioEvent<string, string, bool> DriverMessageSent = new FioEvent<string, string, bool>();
    /// <summary>
    /// Raised by AddBitIO/RemoveBitIO and their float and integer counterparts, and by OnDestroy
    /// for every point still registered.
    /// </summary>
    public FioEvent<BitIO> OnBitIOAdded = new FioEvent<BitIO>();
    public FioEvent<BitIO> OnBitIORemoved = new FioEvent<BitIO>();
    public FioEvent<FloatIO> OnFloatIOAdded = new FioEvent<FloatIO>();
    public FioEvent<FloatIO> OnFloatIORemoved = new FioEvent<FloatIO>();
    public FioEvent<IntIO> OnIntIOAdded = new FioEvent<IntIO>();
    public FioEvent<IntIO> OnIntIORemoved = new FioEvent<IntIO>();

    /// <summary>
    /// Components found on the object tagged "Scripting" during Awake; later code uses them without
    /// null checks.
    /// </summary>
    FactoryIO.Scripting.License _license;
    FactoryIO.Scripting.Scene _scene;
    FactoryIO.Scripting.App _app;
    FactoryIO.Scripting.UI _ui;
    ContextMediator _contextMediator;
    FactoryIO.Scripting.LocalizationManager _localizationManager;
    FactoryIO.Scripting.CameraManager _cameraManager;

    /// <summary>
    /// Drivers that are cleared, serialized, deserialized and written to command lines. OpenDriver
    /// and ControlIO2Driver are not in it, so those steps never touch them.
    /// </summary>
    List<DriverBase> _driversList = new List<DriverBase>();
    /// <summary>
    /// Registry of every point the manager knows, one dictionary per value type, keyed by the
    /// point's Guid; the same key may appear in more than one dictionary.
    /// </summary>
    Dictionary<Guid, BitIO> _bitIODic = new Dictionary<Guid, BitIO>();
    Dictionary<Guid, FloatIO> _floatIODic = new Dictionary<Guid, FloatIO>();
    Dictionary<Guid, IntIO> _intIODic = new Dictionary<Guid, IntIO>();

    Console _console;

    /// <summary>
    /// Built-in inputs that Update fills from the scene state each frame.
    /// </summary>
    BitInput _runInput;
    BitInput _resetInput;
    BitInput _pauseInput;
    FloatInput _timeScaleInput;

    /// <summary>
    /// Built-in outputs that Update reads each frame and applies to the scene through the
    /// edge-triggered setters below.
    /// </summary>
    BitOutput _runOutput;
    BitOutput _pauseOutput;
    BitOutput _resetOutput;
    IntOutput _cameraIndexOutput;

    /// <summary>
    /// Memory value written together with _timeScaleInput, so the effective time scale is also
    /// available as a memory value at float address 240.
    /// </summary>
    MemoryFloat _timeScaleMem;

    /// <summary>
    /// Flags set by the Fire and Close methods and cleared by Update after it raises the matching
    /// event, so those events are raised only from Update.
    /// </summary>
    bool _toFireOnIONameChanged = false;
    bool _toFireDriverStatusChanged = false;
    bool _toFireMessageSent = false;
    bool _toCloseMessage = false;
    string _messageToSentTitle;
    string _messageToSentMessage;
    bool _toShowMessagePopup;

    /// <summary>
    /// Backing field for CurrentDriver. Only the property setter assigns it.
    /// </summary>
    Driver _currentDriver;
    /// <summary>
    /// Last output values applied to the scene; the setters compare against them so that each
    /// action happens only when the value changes.
    /// </summary>
    bool _runOut;
    bool _pauseOut;
    bool _resetOut;
    int _cameraIndexOut;

    /// <summary>
    /// Set to the most recently awakened instance; it is never cleared.
    /// </summary>
    static public DriverManager Instance
    {
        get;
        private set;
    }

    public Console Console
    {
        get;
        private set;
    }

    /// <summary>
    /// The driver the user or the loaded file asked for. OnLicenseChange tries to restore it even
    /// after CurrentDriver has fallen back to another driver.
    /// </summary>
    public Driver DesiredDriver
    {
        get;
        set;
    }

    /// <summary>
    /// Does nothing when the value is unchanged or its license is locked. Otherwise it resets all
    /// point values, re-enables the matching driver components and raises DriverChanged.
    /// </summary>
    public Driver CurrentDriver
    {
        get
        {
            return _currentDriver;
        }

        set
        {
            // A rejected value leaves the current driver, the point values and the enabled
            // components as they are, with no event raised.
            if ((_currentDriver == value) || !_license.DriverUnlocked(value))
            {
                return;
            }

            // When the open driver is licensed, asking for None selects Open instead, so with that
            // license CurrentDriver cannot become None through this path.
            if ((value == Driver.None) && _license.OpenDriverUnlocked)
            {
                _currentDriver = Driver.Open;
            }
            else
            {
                _currentDriver = value;
            }

            // Point values are reset before the components switch over, so the newly enabled
            // driver does not start from the old driver's values.
            ResetPointIOs();

            UpdateCurrentDriver();

            DriverChanged?.Invoke();
        }
    }

    /// <summary>
    /// Driver components, all looked up on this manager's own GameObject during Awake.
    /// </summary>
    public OpenDriver                   OpenDriver                  { get; private set; }
    public ControlIO2Driver             ControlIO2Driver            { get; private set; }
    public Advantech4750Driver          Advantech4750Driver         { get; private set; }
    public Advantech4704Driver          Advantech4704Driver         { get; private set; }
    public AllenBradleyLogix5000Driver  AllenBradleyLogix5000       { get; private set; }
    public AllenBradleyMicro800Driver   AllenBradleyMicro800        { get; private set; }
    public AllenBradleyMicroLogixDriver AllenBradleyMicroLogix      { get; private set; }
    public AllenBradleySLC5Driver       AllenBradleySLC5            { get; private set; }
    public AutomgenDriver               AutomgenDriver              { get; private set; }
    public ControlIODriver              ControlIODriver             { get; private set; }
    public DORRERIXDriver                    DORRERIXDriver                   { get; private set; }
    public ModbusTCPClientDriver        ModbusTCPClientDriver       { get; private set; }
    public ModbusTCPServerDriver        ModbusTCPServerDriver       { get; private set; }
    public OPCClientDriver              OPCClientDADriver           { get; private set; }
    public SiemensLOGODriver            SiemensLOGOTCPDriver        { get; private set; }
    public SiemensS7300S7400Driver      SiemensS7300S7400TCPDriver  { get; private set; }
    public SiemensS71200S71500Driver    SiemensS71200S71500TCPDriver{ get; private set; }
    public S7PLCSIMDriver               SiemensS7PLCSIMDriver       { get; private set; }

    /// <summary>
    /// Read by UpdateCurrentDriver to decide whether ControlIO2Driver runs, and written out by
    /// ToCommandLines.
    /// </summary>
    public bool UseAltIPC
    {
        get;
        set;
    }

    /// <summary>
    /// Collects dependencies, builds the built-in points and subscribes to scene, language, license
    /// and context events. It must run before Start, which selects the first driver.
    /// </summary>
    private void Awake()
    {
        DriverManager.Instance = this;

        // Every scripting service comes from this one tagged object; if no object has the tag, the
        // GetComponent calls below throw.
        var scriptingObject = GameObject.FindWithTag("Scripting");

        Console = scriptingObject.GetComponent<Console>();
        _license = scriptingObject.GetComponent<FactoryIO.Scripting.License>();
        _scene = scriptingObject.GetComponent<FactoryIO.Scripting.Scene>();
        _app = scriptingObject.GetComponent<FactoryIO.Scripting.App>();
        _ui = scriptingObject.GetComponent<UI>();
        _contextMediator = scriptingObject.GetComponent<ContextMediator>();
        _localizationManager = scriptingObject.GetComponent<FactoryIO.Scripting.LocalizationManager>();
        _cameraManager = scriptingObject.GetComponent<FactoryIO.Scripting.CameraManager>();
        _console = scriptingObject.GetComponent<Console>();

        // GetComponent returns null for any driver missing from this GameObject;
        // UpdateCurrentDriver then fails when it sets that driver's enabled flag.
        OpenDriver                  = GetComponent<OpenDriver>();
        ControlIO2Driver            = GetComponent<ControlIO2Driver>();
        Advantech4750Driver         = GetComponent<Advantech4750Driver>();
        Advantech4704Driver         = GetComponent<Advantech4704Driver>();
        AutomgenDriver              = GetComponent<AutomgenDriver>();
        ControlIODriver             = GetComponent<ControlIODriver>();
        DORRERIXDriver                   = GetComponent<DORRERIXDriver>();
        ModbusTCPClientDriver       = GetComponent<ModbusTCPClientDriver>();
        ModbusTCPServerDriver       = GetComponent<ModbusTCPServerDriver>();
        SiemensLOGOTCPDriver        = GetComponent<SiemensLOGODriver>();
        SiemensS7300S7400TCPDriver  = GetComponent<SiemensS7300S7400Driver>();
        SiemensS71200S71500TCPDriver= GetComponent<SiemensS71200S71500Driver>();
        OPCClientDADriver           = GetComponent<OPCClientDriver>();
        AllenBradleyLogix5000       = GetComponent<AllenBradleyLogix5000Driver>();
        AllenBradleyMicro800        = GetComponent<AllenBradleyMicro800Driver>();
        AllenBradleyMicroLogix      = GetComponent<AllenBradleyMicroLogixDriver>();
        AllenBradleySLC5            = GetComponent<AllenBradleySLC5Driver>();
        SiemensS7PLCSIMDriver       = GetComponent<S7PLCSIMDriver>();

        // The list order is the order used for Clear, ToCommandLines, Serialize and Deserialize.
        _driversList.Add(Advantech4750Driver);
        _driversList.Add(Advantech4704Driver);
        _driversList.Add(AllenBradleyLogix5000);
        _driversList.Add(AllenBradleyMicro800);
        _driversList.Add(AllenBradleyMicroLogix);
        _driversList.Add(AllenBradleySLC5);
        _driversList.Add(AutomgenDriver);
        _driversList.Add(ControlIODriver);
        _driversList.Add(DORRERIXDriver);
        _driversList.Add(ModbusTCPClientDriver);
        _driversList.Add(ModbusTCPServerDriver);
        _driversList.Add(OPCClientDADriver);
        _driversList.Add(SiemensLOGOTCPDriver);
        _driversList.Add(SiemensS7300S7400TCPDriver);
        _driversList.Add(SiemensS71200S71500TCPDriver);
        _driversList.Add(SiemensS7PLCSIMDriver);

        // Driver IO
        _timeScaleMem = MemoryMap.Instance.GetFloat(240);

        // Run, pause and reset use bit addresses 496, 497 and 498 on both the input and output
        // sides, and the float input and integer output both use address 240. Their names are set
        // later, in OnLanguageChanged.
        _runInput = new BitInput()
        {
            Address = 496
        };

        _pauseInput = new BitInput()
        {
            Address = 497
        };

        _resetInput = new BitInput()
        {
            Address = 498
        };

        _timeScaleInput = new FloatInput()
        {
            Address = 240
        };

        _runOutput = new BitOutput()
        {
            Address = 496
        };

        _pauseOutput = new BitOutput()
        {
            Address = 497
        };

        _resetOutput = new BitOutput()
        {
            Address = 498
        };

        _cameraIndexOutput = new IntOutput()
        {
            Address = 240
        };

        // Renamed memory points only set a flag here; Update raises IONamesChanged on the next
        // frame.
        MemoryMap.Instance.InputsNameChanged += OnExternalIONameChanged;
        MemoryMap.Instance.OutputsNameChanged += OnExternalIONameChanged;

        _scene.OnSceneReset += OnSceneReset;
        _localizationManager.LanguageChanged += OnLanguageChanged;
        _license.LicenseChanged += OnLicenseChange;
        _contextMediator.SwitchedToEdit += OnSwitchToEdit;

        // Both are set to None before Start picks a licensed driver, so the property starts from a
        // known value.
        CurrentDriver = Driver.None;
        DesiredDriver = Driver.None;
    }

    /// <summary>
    /// Picks a driver only after every Awake has run, then names the built-in points in the current
    /// language.
    /// </summary>
    private void Start()
    {
        InitializeCurrentDriver();
        OnLanguageChanged(_localizationManager);
    }

    /// <summary>
    /// Edge-triggered: true switches to the run context and false to the edit context, each only on
    /// a change.
    /// </summary>
    bool RunOut
    {
        set
        {
            if (_runOut == value)
            {
                return;
            }

            _runOut = value;

            if (_runOut)
            {
                _contextMediator.SetRunContext();
            }
            else
            {
                _contextMediator.SetEditContext();
            }
        }
    }

    /// <summary>
    /// Mirrors the pause output into the scene's paused flag, but only when the output changes.
    /// </summary>
    bool PauseOut
    {
        set
        {
            if (_pauseOut == value)
            {
                return;
            }

            _pauseOut = value;

            _scene.Paused = _pauseOut;
        }
    }

    /// <summary>
    /// Resets the scene only on the rising edge; the output must drop back to false before another
    /// reset can fire.
    /// </summary>
    bool ResetOut
    {
        set
        {
            if (_resetOut == value)
            {
                return;
            }

            _resetOut = value;

            if (_resetOut)
            {
                _scene.Reset();
            }
        }
    }

    /// <summary>
    /// Loads a saved camera position whenever the index changes. Writing the same index again does
    /// nothing.
    /// </summary>
    int CameraIndexOut
    {
        set
        {
            if (_cameraIndexOut == value)
            {
                return;
            }

            _cameraIndexOut = value;

            _cameraManager.LoadPosition(_cameraIndexOut);
        }
    }

    /// <summary>
    /// Runs every frame in a fixed order: scene state goes into the inputs, the outputs are applied
    /// to the scene, and then queued UI events are raised.
    /// </summary>
    void Update()
    {
        // Update the In IOs
        _runInput.Value = (_contextMediator.Current == Contexts.Run) && !_resetInput.Value;
        _pauseInput.Value = _scene.Paused;
        // Reports 0 whenever the scene is not running or is paused. Because run reads false while
        // the reset input is held, time scale also reads 0 during the one-second reset pulse.
        _timeScaleInput.Value = _timeScaleMem.Value = (_runInput.Value && !_pauseInput.Value) ? BtDiscreteDynamicsWorld.Instance.EffectiveTimeScale : 0.0f;

        // Check the Out IOs
        RunOut = _runOutput.Value;
        // The outputs are applied after the inputs are written, so an output change takes effect
        // in the scene within the same frame.
        PauseOut = _pauseOutput.Value;
        ResetOut = _resetOutput.Value;
        CameraIndexOut = _cameraIndexOutput.Value;

        // Check if there's anything to send to the UI
        if (_toFireDriverStatusChanged)
        {
            // Each flag gives at most one event per frame, however many times it was set since the
            // last frame.
            DriverStatusChanged?.Invoke();
            _toFireDriverStatusChanged = false;
        }

        if (_toFireOnIONameChanged)
        {
            IONamesChanged?.Invoke();
            _toFireOnIONameChanged = false;
        }

        if (_toFireMessageSent)
        {
            // Only the last title and message queued before this frame are delivered; for example,
            // two FireMessageSent calls in one frame show only the second.
            DriverMessageSent?.Invoke(_messageToSentTitle, _messageToSentMessage, _toShowMessagePopup);

            _toFireMessageSent = false;
        }

        if (_toCloseMessage)
        {
            CloseDriverMessage?.Invoke();
            _toCloseMessage = false;
        }
    }

    /// <summary>
    /// Resets every built-in and registered point and raises a removal event for each registered
    /// one. It then unsubscribes and disposes the shared memory map.
    /// </summary>
    void OnDestroy()
    {
        _timeScaleMem.Reset();
        _runInput.Reset();
        _pauseInput.Reset();
        _resetInput.Reset();
        _timeScaleInput.Reset();
        _runOutput.Reset();
        _pauseOutput.Reset();
        _resetOutput.Reset();
        _cameraIndexOutput.Reset();

        // Each loop enumerates a copy of the values, so a handler that changes the dictionary does
        // not break the loop.
        foreach (var bitIO in new List<BitIO>(_bitIODic.Values))
        {
            bitIO.Reset();
            OnBitIORemoved?.Invoke(bitIO);
        }

        foreach (var floatIO in new List<FloatIO>(_floatIODic.Values))
        {
            floatIO.Reset();
            OnFloatIORemoved?.Invoke(floatIO);
        }

        foreach (var intIO in new List<IntIO>(_intIODic.Values))
        {
            intIO.Reset();
            OnIntIORemoved?.Invoke(intIO);
        }

        // Unity objects may already be destroyed during teardown, so each subscription is removed
        // only when its source still exists.
        if (MemoryMap.Instance != null)
        {
            MemoryMap.Instance.InputsNameChanged -= OnExternalIONameChanged;
            MemoryMap.Instance.OutputsNameChanged -= OnExternalIONameChanged;
            MemoryMap.Instance.Dispose();
        }

        if (_scene)
        {
            _scene.OnSceneReset -= OnSceneReset;
        }

        if (_localizationManager)
        {
            _localizationManager.LanguageChanged -= OnLanguageChanged;
        }

        if (_license)
        {
            _license.LicenseChanged -= OnLicenseChange;
        }
        if (_contextMediator)
        {
            _contextMediator.SwitchedToEdit -= OnSwitchToEdit;
        }
    }

    private void InitializeCurrentDriver()
    {
             // The first licensed driver in this fixed order wins, and Open comes first. Either
             // Advantech license selects the combined value, so for example a 4704-only license
             // sets Advantech4704and4750.
             if (_license.OpenDriverUnlocked                 ) CurrentDriver = Driver.Open;
        else if (_license.Advantech4704DriverUnlocked        ||
                 _license.Advantech4750DriverUnlocked        ) CurrentDriver = Driver.Advantech4704and4750;
        else if (_license.AllenBradleyLogix5000Unlocked      ) CurrentDriver = Driver.AllenBradleyLogix5000;
        else if (_license.AllenBradleyMicro800Unlocked       ) CurrentDriver = Driver.AllenBradleyMicro800;
        else if (_license.AllenBradleyMicroLogixUnlocked     ) CurrentDriver = Driver.AllenBradleyMicroLogix;
        else if (_license.AllenBradleySLC5Unlocked           ) CurrentDriver = Driver.AllenBradleySLC5;
        else if (_license.AutomgenDriverUnlocked             ) CurrentDriver = Driver.Automgen;
        else if (_license.ControlIODriverUnlocked            ) CurrentDriver = Driver.ControlIO;
        else if (_license.DORRERIXDriverUnlocked                  ) CurrentDriver = Driver.DORRERIX;
        else if (_license.ModbusTCPClientDriverUnlocked      ) CurrentDriver = Driver.ModbusTCPClient;
        else if (_license.ModbusTCPServerDriverUnlocked      ) CurrentDriver = Driver.ModbusTCPServer;
        else if (_license.OPCClientDAUnlocked                ) CurrentDriver = Driver.OPCClientDA;
        else if (_license.SiemensLOGOTCPUnlocked             ) CurrentDriver = Driver.SiemensLOGOTCP;
        else if (_license.SiemensS7300TCPUnlocked   ||
                 _license.SiemensS7400TCPUnlocked   ||
                 _license.SiemensS7300S7400TCPUnlocked       ) CurrentDriver = Driver.SiemensS7300S7400TCP;
        else if (_license.SiemensS71200TCPUnlocked  ||
                 _license.SiemensS71500TCPUnlocked  ||
                 _license.SiemensS71200S71500TCPUnlocked     ) CurrentDriver = Driver.SiemensS71200S71500TCP;
        else if (_license.SiemensS7PLCSIMUnlocked            ) CurrentDriver = Driver.SiemensS7PLCSIM;
        else                                                   CurrentDriver = Driver.None;
    }

    /// <summary>
    /// Enables each component whose bit is in the current driver and disables the rest.
    /// </summary>
    public void UpdateCurrentDriver()
    {
        // Here we initialize the PLCs for the current driver
        // Remember: Only call this domain code in the main thread

        OpenDriver                  .enabled = _license.OpenDriverUnlocked;
        // ControlIO2Driver runs only when alternate IPC is requested, its license is present, and
        // the current driver is Open or None.
        ControlIO2Driver            .enabled = (UseAltIPC) && _license.AltMemoryMapUnlocked && (_currentDriver == Driver.Open || _currentDriver == Driver.None);
        // With a combined value such as Advantech4704and4750 (2 | 4), both this line and the next
        // yield true.
        Advantech4750Driver         .enabled = (_currentDriver & Driver.Advantech4750               ) != 0; 
        Advantech4704Driver         .enabled = (_currentDriver & Driver.Advantech4704               ) != 0; 
        AllenBradleyLogix5000       .enabled = (_currentDriver & Driver.AllenBradleyLogix5000       ) != 0;
        AllenBradleyMicro800        .enabled = (_currentDriver & Driver.AllenBradleyMicro800        ) != 0;
        AllenBradleyMicroLogix      .enabled = (_currentDriver & Driver.AllenBradleyMicroLogix      ) != 0;
        AllenBradleySLC5            .enabled = (_currentDriver & Driver.AllenBradleySLC5            ) != 0;
        AutomgenDriver              .enabled = (_currentDriver & Driver.Automgen                    ) != 0;
        ControlIODriver             .enabled = (_currentDriver & Driver.ControlIO                   ) != 0;
        DORRERIXDriver                   .enabled = (_currentDriver & Driver.DORRERIX                         ) != 0;
        ModbusTCPClientDriver       .enabled = (_currentDriver & Driver.ModbusTCPClient             ) != 0;
        ModbusTCPServerDriver       .enabled = (_currentDriver & Driver.ModbusTCPServer             ) != 0;
        OPCClientDADriver           .enabled = (_currentDriver & Driver.OPCClientDA                 ) != 0;
        SiemensLOGOTCPDriver        .enabled = (_currentDriver & Driver.SiemensLOGOTCP              ) != 0;
        SiemensS7300S7400TCPDriver  .enabled = (_currentDriver & Driver.SiemensS7300S7400TCP        ) != 0;
        SiemensS71200S71500TCPDriver.enabled = (_currentDriver & Driver.SiemensS71200S71500TCP      ) != 0;
        SiemensS7PLCSIMDriver       .enabled = (_currentDriver & Driver.SiemensS7PLCSIM             ) != 0;
    }

    /// <summary>
    /// Answers a scene reset by clearing point values and holding the reset input true for one
    /// second of unscaled time.
    /// </summary>
    void OnSceneReset(FactoryIO.Scripting.Scene sender)
    {
        // While a reset pulse is still active, a second reset neither restarts the pulse nor
        // clears the points again.
        if (_resetInput.Value == true)
        {
            return;
        }

        ResetPointIOs();

        // Update reports the run input as false while this is true, so the controller sees the
        // scene as not running during the pulse.
        _resetInput.Value = true;

        // The coroutine clears the flag afterwards; until then, the guard above ignores further
        // resets.
        StartCoroutine(SetIOValueDelayed(_resetInput, false, 1.0f));
    }
    /// <summary>
    /// Leaving run mode clears all point values, while ResetPointIOs keeps the built-in outputs as
    /// they were.
    /// </summary>
    void OnSwitchToEdit(ContextMediator mediator)
    {
        ResetPointIOs();
    }

    /// <summary>
    /// Waits by counting unscaled frame time, so pausing or slowing the scene does not stretch the
    /// delay. It yields at least one frame whenever the delay is positive.
    /// </summary>
    IEnumerator SetIOValueDelayed(BitIO point, bool value, float delayInSeconds)
    {
        while(delayInSeconds > 0.0f)
        {
            yield return null;
            delayInSeconds -= Time.unscaledDeltaTime;
        }
        point.Value = value;
    }

    /// <summary>
    /// Names every built-in point as the app name followed by a localized label in parentheses.
    /// Start calls this once directly, and later calls follow language changes.
    /// </summary>
    void OnLanguageChanged(LocalizationManager sender)
    {
        _runInput.Name = $"{_app.Name} ({Localization.Get("$MEM_IN_RUN")})";
        _pauseInput.Name = $"{_app.Name} ({Localization.Get("$MEM_IN_PAUSE")})";
        _resetInput.Name = $"{_app.Name} ({Localization.Get("$MEM_IN_RESET")})";
        _timeScaleInput.Name = $"{_app.Name} ({Localization.Get("$MEM_IN_TIMESCALE")})";
        _timeScaleMem.Name = $"{_app.Name} ({Localization.Get("$MEM_MEM_TIMESCALE")})";

        _runOutput.Name = $"{_app.Name} ({Localization.Get("$MEM_OUT_RUN")})";
        _pauseOutput.Name = $"{_app.Name} ({Localization.Get("$MEM_OUT_PAUSE")})";
        _resetOutput.Name = $"{_app.Name} ({Localization.Get("$MEM_OUT_RESET")})";
        _cameraIndexOutput.Name = $"{_app.Name} ({Localization.Get("$MEM_OUT_CAMERA_IDX")})";
    }

    /// <summary>
    /// Tries to restore the desired driver, then checks whether the license still covers whatever
    /// driver is current and falls back to the first licensed one if not.
    /// </summary>
    void OnLicenseChange(object sender, LicenseEventArgs e)
    {
        // The setter may refuse the desired driver if its license is still locked, which leaves
        // the current driver unchanged.
        if (CurrentDriver != DesiredDriver)
        {
            CurrentDriver = DesiredDriver;
        }

        // Values with no case here, such as None or a single S7-300 bit, stay false, so they
        // always lead to InitializeCurrentDriver.
        bool driverLicenseIntact = false;

        switch (CurrentDriver)
        {
            case Driver.Open:                       driverLicenseIntact = _license.OpenDriverUnlocked; break;
            case Driver.Advantech4750:              driverLicenseIntact = _license.Advantech4750DriverUnlocked; break;
            case Driver.Advantech4704:              driverLicenseIntact = _license.Advantech4704DriverUnlocked; break;
            case Driver.Advantech4704and4750:       driverLicenseIntact = _license.Advantech4704and4750DriverUnlocked; break;
            case Driver.AllenBradleyLogix5000:      driverLicenseIntact = _license.AllenBradleyLogix5000Unlocked; break;
            case Driver.AllenBradleyMicro800:       driverLicenseIntact = _license.AllenBradleyMicro800Unlocked; break;
            case Driver.AllenBradleyMicroLogix:     driverLicenseIntact = _license.AllenBradleyMicroLogixUnlocked; break;
            case Driver.AllenBradleySLC5:           driverLicenseIntact = _license.AllenBradleySLC5Unlocked; break;
            case Driver.Automgen:                   driverLicenseIntact = _license.AutomgenDriverUnlocked; break;
            case Driver.ControlIO:                  driverLicenseIntact = _license.ControlIODriverUnlocked; break;
            case Driver.DORRERIX:                        driverLicenseIntact = _license.DORRERIXDriverUnlocked; break;
            case Driver.ModbusTCPClient:            driverLicenseIntact = _license.ModbusTCPClientDriverUnlocked; break;
            case Driver.ModbusTCPServer:            driverLicenseIntact = _license.ModbusTCPServerDriverUnlocked; break;
            case Driver.OPCClientDA:                driverLicenseIntact = _license.OPCClientDAUnlocked; break;
            case Driver.SiemensLOGOTCP:             driverLicenseIntact = _license.SiemensLOGOTCPUnlocked; break;
            case Driver.SiemensS7300S7400TCP:       driverLicenseIntact = _license.SiemensS7300S7400TCPUnlocked; break;
            case Driver.SiemensS71200S71500TCP:     driverLicenseIntact = _license.SiemensS71200S71500TCPUnlocked; break;
            case Driver.SiemensS7PLCSIM:            driverLicenseIntact = _license.SiemensS7PLCSIMUnlocked; break;
        }

        if (!driverLicenseIntact)
        {
            InitializeCurrentDriver();
        }
    }

    /// <summary>
    /// May be called outside the main thread, so it only sets a flag for Update to act on.
    /// </summary>
    void OnExternalIONameChanged(MemoryMap sender, MemoriesChangedEventArgs args)
    {
        _toFireOnIONameChanged = true;
    }

    /// <summary>
    /// Queues DriverStatusChanged for the next Update instead of raising it immediately.
    /// </summary>
    public void FireDriverStatusChanged()
    {
        _toFireDriverStatusChanged = true;
    }

    public void FireOnIONameChanged()
    {
        _toFireOnIONameChanged = true;
    }

    /// <summary>
    /// Logs the message at once but shows it on the next frame. The last argument is passed to
    /// DriverMessageSent's third parameter and defaults to true.
    /// </summary>
    public void FireMessageSent(string title, string message, bool isAnErrorMessage = true)
    {
        _toFireMessageSent = true;
        _messageToSentTitle = title;
        _messageToSentMessage = message;
        _toShowMessagePopup = isAnErrorMessage;

        UnityEngine.Debug.Log($"({_messageToSentTitle}) {_messageToSentMessage}");
    }

    public void CloseMessage()
    {
        _toCloseMessage = true;
    }

    /// <summary>
    /// Clears the value of every registered point while keeping the four built-in outputs as they
    /// were.
    /// </summary>
    public void ResetPointIOs()
    {
        // The outputs are saved first because they may be registered in the dictionaries. If they
        // were cleared, Update could, for example, drop a true run output and switch the scene to
        // edit mode.
        bool runVal = _runOutput.Value;
        bool resetVal = _resetOutput.Value;
        bool pauseVal = _pauseOutput.Value;
        int cameraIdxVal = _cameraIndexOutput.Value;

        foreach (var kv in _bitIODic)
        {
            kv.Value.ValueReset();
        }

        foreach (var kv in _floatIODic)
        {
            kv.Value.ValueReset();
        }

        foreach (var kv in _intIODic)
        {
            kv.Value.ValueReset();
        }

        // Restored after the loops so the built-in outputs keep the values they had before the
        // reset.
        _runOutput.Value = runVal;
        _resetOutput.Value = resetVal;
        _pauseOutput.Value = pauseVal;
        _cameraIndexOutput.Value = cameraIdxVal;
    }
    /// <summary>
    /// Clears every listed driver, then removes the eight built-in points and registers them again,
    /// raising a removed event and then an added event for each.
    /// </summary>
    public void ResetDrivers()
    {
        // We call "Clear()" on all of them when they are loading the PLCs driver
        foreach (var driver in _driversList.OfType<DriverBase>())
        {
            // OfType skips null entries, so a driver component missing from the list's slot is not
            // called.
            driver.Clear();
        }
        
        // Now we remove and re-add the default IOs
        RemoveBitIO(_runInput.Key);
        // Removal comes first because AppPointIO ignores keys that are already present, so a plain
        // re-add would raise no added event.
        RemoveBitIO(_pauseInput.Key);
        RemoveBitIO(_resetInput.Key);
        RemoveFloatIO(_timeScaleInput.Key);
        RemoveBitIO(_runOutput.Key);
        RemoveBitIO(_pauseOutput.Key);
        RemoveBitIO(_resetOutput.Key);
        RemoveIntIO(_cameraIndexOutput.Key);

        // After Deserialize has called ChangeKey, these calls register the points under their
        // restored keys.
        AddBitIO(_runInput.Key, _runInput);
        AddBitIO(_pauseInput.Key, _pauseInput);
        AddBitIO(_resetInput.Key, _resetInput);
        AddFloatIO(_timeScaleInput.Key, _timeScaleInput);
        AddBitIO(_runOutput.Key, _runOutput);
        AddBitIO(_pauseOutput.Key, _pauseOutput);
        AddBitIO(_resetOutput.Key, _resetOutput);
        AddIntIO(_cameraIndexOutput.Key, _cameraIndexOutput);
    }
    /// <summary>
    /// Builds the command-line text: the alternate IPC setting first, then whatever each listed
    /// driver appends, in list order.
    /// </summary>
    public string ToCommandLines()
    {
        var sb = new StringBuilder();

        sb.AppendLine($"drivers.alt_ipc = {UseAltIPC}");

        foreach (var driver in _driversList.OfType<DriverBase>())
        {
            driver.ToCommandLines(sb);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Searches the bit, float and integer registries in that order. For Guid.Empty, or a key that
    /// is in none of them, it returns null.
    /// </summary>
    public PointIO GetPointIO(Guid key)
    {
        if (key == Guid.Empty)
        {
            return null;
        }

        BitIO bitIO;
        if (_bitIODic.TryGetValue(key, out bitIO))
        {
            return bitIO;
        }

        FloatIO floatIO;
        if (_floatIODic.TryGetValue(key, out floatIO))
        {
            return floatIO;
        }

        IntIO intIO;
        if (_intIODic.TryGetValue(key, out intIO))
        {
            return intIO;
        }

        // Fallback in case there's no PointIO in the manager with the specified key
        return null;
    }

    /// <summary>
    /// True when another registered bit point has the same address and memory type. Only bit points
    /// are compared, so a float point at that address does not count.
    /// </summary>
    public bool BitIOMemoryAddressBeingUsed(BitIO origValue)
    {
        foreach (BitIO value in _bitIODic.Values)
        {
            // The third check keeps the point from matching itself when it is already registered.
            if ((value.Address == origValue.Address) && (value.MemoryType == origValue.MemoryType) && (value != origValue))
            {
                return true;
            }
        }
        return false;
    }

    public bool FloatIOMemoryAddressBeingUsed(FloatIO origValue)
    {
        foreach (FloatIO value in _floatIODic.Values)
        {
            if ((value.Address == origValue.Address) && (value.MemoryType == origValue.MemoryType) && (value != origValue))
            {
                return true;
            }
        }
        return false;
    }

    public bool IntIOMemoryAddressBeingUsed(IntIO origValue)
    {
        foreach (IntIO value in _intIODic.Values)
        {
            if ((value.Address == origValue.Address) && (value.MemoryType == origValue.MemoryType) && (value != origValue))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Writes one Drivers element holding the driver choice and the eight built-in keys as
    /// attributes, followed by each listed driver's own content. Open and None are both saved as 0,
    /// since CurrentDriver &lt;= Open writes None, and every other driver is saved as its integer
    /// flag value.
    /// </summary>
    public void Serialize(XmlWriter writer)
    {
        writer.WriteStartElement("Drivers");

        // Save the current driver we're using
        writer.WriteAttributeString("CurrentDriver", ((int)(CurrentDriver <= Driver.Open ? Driver.None : CurrentDriver)).ToString());
        writer.WriteAttributeString("RunInputKey", _runInput.Key.ToString());
        writer.WriteAttributeString("PauseInputKey", _pauseInput.Key.ToString());
        writer.WriteAttributeString("ResetInputKey", _resetInput.Key.ToString());
        writer.WriteAttributeString("TimeScaleInputKey", _timeScaleInput.Key.ToString());
        writer.WriteAttributeString("RunOutputKey", _runOutput.Key.ToString());
        writer.WriteAttributeString("PauseOutputKey", _pauseOutput.Key.ToString());
        writer.WriteAttributeString("ResetOutputKey", _resetOutput.Key.ToString());
        writer.WriteAttributeString("CameraIndexOutputKey", _cameraIndexOutput.Key.ToString());

        foreach (var driver in _driversList.OfType<DriverBase>())
        {
            driver.Serialize(writer);
        }

        writer.WriteEndElement();
    }
    /// <summary>
    /// Returns false when there is no Drivers node, and also when any step below throws. Each
    /// listed driver still loads even if an earlier step failed.
    /// </summary>
    public bool Deserialize(XmlNode rootNode, Version version)
    {
        var drivers = rootNode.SelectSingleNode("Drivers");
        if (drivers == null)
        {
            return false;
        }
        bool error = false;

        try
        {
            // The driver is assigned to DesiredDriver before CurrentDriver, so even if the license
            // refuses it now, a later license change can still select it.
            if (drivers.Attributes["CurrentDriver"] != null)
            {
                var driver = (Driver)int.Parse(drivers.Attributes["CurrentDriver"].Value);

                DesiredDriver = driver;
                CurrentDriver = driver;
            }
            // The four input keys are required: a missing attribute throws, which skips every
            // later key, including the optional outputs below.
            _runInput.ChangeKey(new Guid(drivers.Attributes["RunInputKey"].Value));
            _pauseInput.ChangeKey(new Guid(drivers.Attributes["PauseInputKey"].Value));
            _resetInput.ChangeKey(new Guid(drivers.Attributes["ResetInputKey"].Value));
            _timeScaleInput.ChangeKey(new Guid(drivers.Attributes["TimeScaleInputKey"].Value));

            // The output keys are optional, so a file without them keeps each output's existing
            // key.
            var runOutputAttr = drivers.Attributes["RunOutputKey"];
            if (runOutputAttr != null)
                _runOutput.ChangeKey(new Guid(runOutputAttr.Value));

            var pauseOutputAttr = drivers.Attributes["PauseOutputKey"];
            if (pauseOutputAttr != null)
                _pauseOutput.ChangeKey(new Guid(pauseOutputAttr.Value));

            var resetOutputAttr = drivers.Attributes["ResetOutputKey"];
            if (resetOutputAttr != null)
                _resetOutput.ChangeKey(new Guid(resetOutputAttr.Value));

            var cameraIndexOutputAttr = drivers.Attributes["CameraIndexOutputKey"];
            if (cameraIndexOutputAttr != null)
                _cameraIndexOutput.ChangeKey(new Guid(cameraIndexOutputAttr.Value));
        }
        catch (System.Exception e)
        {
            // Logged and written to the console; loading continues with the per-driver step.
            string msg = string.Format("Error loading driver settings. Exception: {0}", e);

            UnityEngine.Debug.Log(msg);
            Console.WriteError(msg);

            error = true;
        }

        // Each driver loads in its own try block, so one driver's failure neither stops the others
        // nor throws out of this method.
        foreach (var driver in _driversList)
        {           
            try
            {
                driver.Deserialize(drivers, version);
            }
            catch (System.Exception e)
            {
                string msg = string.Format("Error loading driver {0}. Exception: {1}", driver.DriverName, e);

                UnityEngine.Debug.Log(msg);
                Console.WriteError(msg);

                error = true;
            }
        }

        // True only when neither the shared settings nor any driver failed.
        return !error;
    }

    /// <summary>
    /// Reads the saved driver number without changing any state. It returns None when the element
    /// or attribute is missing; text that is not a number makes int.Parse throw.
    /// </summary>
    public Driver GetDeserializedDriver(XmlNode rootNode)
    {
        var drivers = rootNode.SelectSingleNode("Drivers");
        if (drivers == null)
        {
            return Driver.None;
        }

        var driverAttr = drivers.Attributes["CurrentDriver"];
        
        if (driverAttr == null)
        {
            return Driver.None;
        }

        // Any integer is cast, including values that match no member; an Open save is read back as
        // 0, which is None.
        return (Driver)int.Parse(driverAttr.Value);
    }

    /// <summary>
    /// Only rewrites an existing CurrentDriver attribute in the given node. It returns false, and
    /// changes nothing, if the element or attribute is missing.
    /// </summary>
    public bool OverrideSerializedDriver(XmlNode rootNode, Driver driver)
    {
        var drivers = rootNode.SelectSingleNode("Drivers");
        if (drivers == null)
        {
            return false;
        }

        var driverAttr = drivers.Attributes["CurrentDriver"];
        if (driverAttr == null)
        {
            return false;
        }

        // The value is written as its raw integer, without the Open-to-None mapping that Serialize
        // applies.
        driverAttr.Value = ((int)driver).ToString();

        return true;
    }
    /// <summary>
    /// Writes CurrentDriver as it is, so an Open driver is stored here as 1, while Serialize stores
    /// it as 0.
    /// </summary>
    public bool OverrideSerializedCurrentDriver(XmlNode rootNode)
    {
        return OverrideSerializedDriver(rootNode, CurrentDriver);
    }

    /// <summary>
    /// Each getter returns the live dictionary values; adding or removing a point while a caller is
    /// still enumerating them makes the enumeration throw.
    /// </summary>
    public IEnumerable<BitIO> GetBitIO()
    {
        return _bitIODic.Values;
    }
    public IEnumerable<FloatIO> GetFloatIO()
    {
        return _floatIODic.Values;
    }
    public IEnumerable<IntIO> GetIntIO()
    {
        return _intIODic.Values;
    }
    /// <summary>
    /// Lazily yields bit points, then float points, then integer points, reading the dictionaries
    /// as they are at enumeration time.
    /// </summary>
    public IEnumerable<PointIO> GetAllPoints()
    {
        return Enumerable.Empty<PointIO>().Concat(_bitIODic.Values).Concat(_floatIODic.Values).Concat(_intIODic.Values);
    }

    /// <summary>
    /// Registers the point under the given key, which may differ from the point's own Key; a key
    /// that is already registered is ignored.
    /// </summary>
    public void AddBitIO(Guid key, BitIO input)
    {
        AppPointIO(key, input, _bitIODic, OnBitIOAdded);
    }

    public void AddFloatIO(Guid key, FloatIO input)
    {
        AppPointIO(key, input, _floatIODic, OnFloatIOAdded);
    }

    public void AddIntIO(Guid key, IntIO input)
    {
        AppPointIO(key, input, _intIODic, OnIntIOAdded);
    }

    /// <summary>
    /// Raises the removed event and then forgets the point; an unknown key does nothing.
    /// </summary>
    public void RemoveBitIO(Guid key)
    {
        RemovePointIO(key, _bitIODic, OnBitIORemoved);
    }

    public void RemoveFloatIO(Guid key)
    {
        RemovePointIO(key, _floatIODic, OnFloatIORemoved);
    }
    public void RemoveIntIO(Guid key)
    {
        RemovePointIO(key, _intIODic, OnIntIORemoved);
    }

    /// <summary>
    /// Shared by the three Add methods: one registry and its event, with no replacement of an
    /// existing entry.
    /// </summary>
    void AppPointIO<T>(Guid key, T point, Dictionary<Guid, T> dic, FioEvent<T> evt)
    {
        // On a duplicate key the first point stays registered and no added event is raised.
        if (dic.ContainsKey(key))
        {
            return;
        }

        // The point is stored before the event, so handlers can already find it through
        // GetPointIO.
        dic.Add(key, point);

        evt?.Invoke(point);
    }

    /// <summary>
    /// Shared by the three Remove methods; it looks up the point so that the event can carry it.
    /// </summary>
    void RemovePointIO<T>(Guid key, Dictionary<Guid, T> dic, FioEvent<T> evt)
    {
        if (!dic.TryGetValue(key, out T point))
        {
            return;
        }

        // The event fires while the point is still registered, so handlers can still look it up by
        // key.
        evt?.Invoke(point);

        dic.Remove(key);
    }

    /// <summary>
    /// Exports the current driver's mapping to the given file. It reports the result either through
    /// the driver window or through the console.
    /// </summary>
    public void ExportMapping(string fileName, bool fromDriverWindow)
    {
        var tagExporter = new TagExporter(this, _app, _scene);

        // From the driver window, success opens a confirmation window and an error shows a driver
        // message; otherwise both go to the console.
        if (fromDriverWindow)
        {
            tagExporter.OnSuccess = (string filePath) =>
            {
                string acknowledgeTitle = Localization.Get("$DW_TagExport_Acknowledge_TITLE");
                string acknowledgehMessage = string.Format(Localization.Get("$DW_TagExport_Acknowledge_MESSAGE"), $"[b]{Path.GetFileName(filePath)}[/b]");
                string acknowledgeOKLabel = string.Format(Localization.Get("$DW_TagExport_Acknowledge_OK"));
                string acknowledgeOpenFolderLabel = string.Format(Localization.Get("$DW_TagExport_Acknowledge_OPEN_FOLDER"));

                ConfirmationWindowNG confirmationWindow = _ui.ConfirmationWindow;
                confirmationWindow.SetNewWindow(acknowledgeTitle, acknowledgehMessage, acknowledgeOKLabel, acknowledgeOpenFolderLabel);
                // The window's second button, wired to onNo, opens the folder that holds the
                // exported file in Windows Explorer.
                confirmationWindow.onNo = () => { Process.Start("explorer.exe", Path.GetDirectoryName(filePath)); };
                confirmationWindow.Show();
            };

            tagExporter.OnError = (string error) => {
                FireMessageSent(Localization.Get("$DW_TagExport_Acknowledge_TITLE"), error);
            };
        }
        else
        {
            // Set only for console-side exports; the window path leaves it unchanged.
            tagExporter.RefreshContentsWindow = true;

            tagExporter.OnSuccess = (string filePath) =>
            {
                _console.Write($"File {Path.GetFileName(filePath)} created successfully.");
            };

            tagExporter.OnError = (string error) =>
            {
                _console.WriteError(error);
            };
        }

        // The S7-1200, S7-1500, their combination, and PLCSIM export in the TIA Portal format;
        // every other driver, including None and Open, exports as CSV.
        switch (CurrentDriver)
        {
            case Driver.SiemensS71200TCP:
            case Driver.SiemensS71500TCP:
            case Driver.SiemensS71200S71500TCP:
            case Driver.SiemensS7PLCSIM:
                tagExporter.DriverMappingToTIAPortal(CurrentDriver, fileName);
                break;

            default:
                tagExporter.DriverMappingToCSV(CurrentDriver, fileName);
                break;
        }
    }
}
