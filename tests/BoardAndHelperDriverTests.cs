using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Automation.BDaq;
using Cysharp.Threading.Tasks;
using FactoryIO.Scripting;
using UaClientStack;
using UnityEngine;
using Xunit;

/// <summary>
/// The drivers that talk to a DAQ board or to a helper program of their own: the Advantech boards through the SDK, and
/// the Allen-Bradley, ControlIO and OPC client drivers through the helper programs they start from the program's
/// External Drivers folder. Each begins behind the licence check: the driver is enabled as DriverManager enables the
/// chosen driver, and where the driver checks the licence itself, the steps that run once it has passed are called.
/// </summary>
public class BoardAndHelperDriverTests
{
    [Fact]
    public void AnAdvantechBoardExchangesBitsWithTheChosenDeviceAndInvertsItsOutputBitsWhenTold()
    {
        TestScene.Load();
        BDaqSimulation.Clear();
        BDaqSimulation.AddBoard(ProductId.BD_USB4750, "USB-4750,BID#0", 3);
        SimulatedBoard chosen = BDaqSimulation.AddBoard(ProductId.BD_USB4750, "USB-4750,BID#1", 5);
        BDaqSimulation.AddBoard(ProductId.BD_USB4704, "USB-4704,BID#0", 7);
        var sensor = new BitInput("$Sensor");
        var lamp = new BitOutput("$Lamp");
        sensor.GetFreeMemory();
        lamp.GetFreeMemory();
        Advantech4750Driver driver = DriverManager.Instance.Advantech4750Driver;
        driver.SetBoardCount(1);
        driver.ChangeBitInput(1, sensor);
        driver.ChangeBitOutput(2, lamp);
        AdvantechBoard board = driver.BoardsList[0];
        TestScene.Type("drivers.advantech_4750.auto_connect = True");

        // The board's worker steps, once the licence check has passed: scan, open the chosen device, write and read.
        Call(board, "UpdateCurrentDevicesList");
        Assert.Equal(new[] { 3, 5 }, board.GetAvailableDevicesDeviceNumbers());
        board.DeviceNumber = 5;
        Call(board, "ConfigureBoard");
        sensor.Value = true;
        chosen.DigitalInputs[0] = 0b100;
        AdvantechCycle(board);

        Assert.True(driver.AutoConnect);
        Assert.Equal(0b10, chosen.DigitalOutputs[0]);
        Assert.True(lamp.Value);
        board.InvertBitOutputs = true;
        AdvantechCycle(board);
        Assert.False(lamp.Value);

        // A USB-4704 board's brute-force search goes past numbers that fail to open and boards without analog modules.
        DriverManager.Instance.Advantech4704Driver.SetBoardCount(1);
        AdvantechBoard board4704 = DriverManager.Instance.Advantech4704Driver.BoardsList[0];
        Call(board4704, "BruteForceOpenDeviceAndGetModule");
        Assert.Equal(7, board4704.device.DeviceNumber);
    }

    [Fact]
    public void TheAllenBradleyDriverStartsItsHelperProgramAndExchangesTagsWithThePlc()
    {
        TestScene.Load();
        var sensor = new BitInput("$Sensor");
        var lamp = new BitOutput("$Lamp");
        var speed = new IntOutput("$Speed");
        sensor.GetFreeMemory();
        lamp.GetFreeMemory();
        speed.GetFreeMemory();
        AllenBradleyDriver driver = DriverManager.Instance.AllenBradleyLogix5000;
        driver.ChangeBitInput(0, sensor);
        driver.ChangeBitOutput(0, lamp);
        driver.ChangeIntOutput(1, speed);
        driver.IPAddress = "127.0.0.1";
        driver.AutoConnect = true;
        sensor.Value = true;

        driver.enabled = true;
        Assert.True(RunFor(() => driver.Connected));

        // The test plays the PLC program: it joins the helper program the driver started and uses its tag table.
        using var plc = new FastRPC.Client((Guid)typeof(AllenBradleyDriver).GetField("iid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(driver));
        var connect = new FastRPC.Message("Connect");
        connect.SetString("ip", "127.0.0.1");
        connect.SetString("driver", "logix");
        Assert.True(Exchange(plc, connect).GetBool("ok"));
        var outputs = new FastRPC.Message("ReadWrite");
        outputs.SetString("w/b/prefix", "BOOL_OUT_");
        outputs.SetInt("w/b/offset", 0);
        outputs.SetBoolArray("w/b/values", new[] { true });
        outputs.SetString("w/i/prefix", "INT_OUT_");
        outputs.SetInt("w/i/offset", 0);
        outputs.SetIntArray("w/i/values", new[] { 0, 1500 });
        Exchange(plc, outputs);
        Assert.True(RunFor(() => lamp.Value && speed.Value == 1500));

        var inputs = new FastRPC.Message("ReadWrite");
        inputs.SetString("r/b/prefix", "BOOL_IN_");
        inputs.SetInt("r/b/offset", 0);
        inputs.SetInt("r/b/count", 2);
        Assert.Equal(new[] { true, false }, Exchange(plc, inputs).GetBoolArray("r/b/values"));
    }

    [Fact]
    public void ControlIOReportsConnectedOnceItsProgramRunsAndValuesCrossTheMapBothWays()
    {
        TestScene.Load();
        var sensor = new BitInput("$Sensor");
        var motor = new IntOutput("$Motor");
        sensor.GetFreeMemory();
        motor.GetFreeMemory();
        ControlIODriver driver = DriverManager.Instance.ControlIODriver;

        // The driver's exchange runs as its UpdateIO runs it after the licence check; the test plays the soft-PLC.
        driver.enabled = true;
        Assert.True(RunFor(() => { ControlIOExchange(driver); return driver.Connected; }));
        using var plc = new ControlIO.Engine.MemoryMap(ControlIO.Engine.MemoryMap.InstancePath);
        sensor.Value = true;
        plc.GetInt(motor.Address, ControlIO.Engine.MemoryType.Register).Value = 1200;
        plc.Update();
        ControlIOExchange(driver);
        ControlIOExchange(driver);
        plc.Update();
        Assert.True(plc.GetBit(sensor.Address, ControlIO.Engine.MemoryType.Coil).Value);
        Assert.Equal(1200, motor.Value);
    }

    [Fact]
    public void TheOpcClientBrowsesItsHostsItemsAndExchangesAMappedInputAndOutput()
    {
        TestScene.Load();
        var sensor = new BitInput("$Sensor");
        var lamp = new BitOutput("$Lamp");
        sensor.GetFreeMemory();
        lamp.GetFreeMemory();
        OPCClientDriver driver = DriverManager.Instance.OPCClientDADriver;

        driver.enabled = true;
        var host = (Grpc.Core.Channel)typeof(DAClient).GetField("_channel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(driver.DAClient);
        Assert.True(host.ConnectAsync(DateTime.UtcNow.AddSeconds(20)).Wait(25000));
        Await(driver.DiscoverServersAsync(""));
        OPCServerID server = Assert.Single(driver.Servers);
        Await(driver.ConnectAsync(server));
        Await(driver.DiscoverItems("Device1.", "Boolean"));
        Assert.Equal(new[] { "Device1.Boolean1", "Device1.Boolean2" }, driver.Items.Select(i => i.ID));
        driver.SetPointIOInput(1, sensor);
        driver.SetPointIOOutput(1, lamp);
        sensor.Value = true;

        Assert.True(server.IsDA);
        Assert.True(RunFor(() => lamp.Value));
        Assert.Equal("Good", driver.Items[1].Status);
        var saved = new StringBuilder();
        using (XmlWriter writer = XmlWriter.Create(saved, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
            driver.Serialize(writer);
        Assert.Contains("ItemName=\"Device1.Boolean2\" ItemDisplayName=\"Boolean2\" ItemDataType=\"Boolean\"", saved.ToString());
    }

    [Fact]
    public void TheOpcClientFindsAUaServerAtALoopbackUrlBrowsesItAndExchangesAMappedInputAndOutput()
    {
        TestScene.Load();
        SimulatedUaServer line = SimulatedUaServer.Add("opc.tcp://127.0.0.1:4840/Line", "Line");
        line.AddVariable("Level", BuiltInType.Double);
        line.AddVariable("Lamp", BuiltInType.Boolean);
        line.AddVariable("Speed", BuiltInType.Int32);
        var level = new FloatInput(0f, 10f, "$Level");
        var speed = new IntOutput("$Speed");
        level.GetFreeMemory();
        speed.GetFreeMemory();
        OPCClientDriver driver = DriverManager.Instance.OPCClientDADriver;
        string shown = null;
        DriverManager.Instance.DriverMessageSent += (title, message, popup) => shown = message;

        driver.enabled = true;
        Await(driver.DiscoverServersAsync("opc.tcp://127.0.0.1:4841"));
        Assert.Contains("opc.tcp://127.0.0.1:4841", shown);
        Await(driver.DiscoverServersAsync("opc.tcp://127.0.0.1:4840"));
        OPCServerID server = Assert.Single(driver.Servers);
        Await(driver.ConnectAsync(server));
        Await(driver.DiscoverItems("", "e"));
        Assert.Equal(new[] { "Level", "Speed" }, driver.Items.Select(i => i.DisplayName));
        driver.SetPointIOInput(0, level);
        driver.SetPointIOOutput(1, speed);
        level.Value = 2.5f;
        line["Speed"] = 1200;

        Assert.False(server.IsDA);
        Assert.True(RunFor(() => speed.Value == 1200 && (double)line["Level"] == 2.5));
        Assert.Equal("Good", driver.Items[0].Status);
    }

    [Fact]
    public void AHelperProgramThatIsNotThereGivesTheErrorTheDriverShows()
    {
        TestScene.Load();
        typeof(App).GetProperty(nameof(App.ExternalDriversPath)).SetValue(TestScene.Get<App>(), Path.Combine(TestScene.Home, "External Drivers"));
        string shown = null;
        DriverManager.Instance.DriverMessageSent += (title, message, popup) => shown = message;
        AllenBradleyDriver driver = DriverManager.Instance.AllenBradleySLC5;

        driver.enabled = true;
        EngineLoop.Frame();
        EngineLoop.Frame();

        Assert.StartsWith("Failed to start fio-allenbradley:", shown);
        Assert.True(driver.HasError);
        DriverManager.Instance.ControlIODriver.enabled = true;
        Assert.True(DriverManager.Instance.ControlIODriver.HasError);
    }

    /// <summary>Runs frames, letting real time pass for the helper programs, until done or the time is up.</summary>
    static bool RunFor(Func<bool> done, int seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
                return false;
            EngineLoop.Frame();
            Thread.Sleep(5);
        }
        return true;
    }

    static void Await(UniTask task)
    {
        var awaiter = task.GetAwaiter();
        Assert.True(RunFor(() => awaiter.IsCompleted));
        awaiter.GetResult();
    }

    static FastRPC.Message Exchange(FastRPC.Client client, FastRPC.Message request)
    {
        FastRPC.Message reply = null;
        Action<FastRPC.Message> take = m => reply = m;
        client.OnMessageReceived += take;
        client.Send(request);
        RunFor(() => { client.Update(); return reply != null; });
        client.OnMessageReceived -= take;
        return reply;
    }

    /// <summary>Calls a step of the object's class or one of its bases, private or not.</summary>
    static void Call(object target, string step, params object[] args)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            MethodInfo method = type.GetMethod(step, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (method != null)
            {
                method.Invoke(target, args.Length == 0 ? null : args);
                return;
            }
        }
        throw new MissingMethodException(target.GetType().Name, step);
    }

    /// <summary>One write and one read of the board's worker, each followed by its progress step on the main thread.</summary>
    static void AdvantechCycle(AdvantechBoard board)
    {
        Call(board, "BgWorker_ProgressChanged", null, null);
        Call(board, "Write");
        Call(board, "Read");
        Call(board, "BgWorker_ProgressChanged", null, null);
    }

    /// <summary>The body of ControlIODriver.UpdateIO after its licence check: every point pair, then the map's update.</summary>
    static void ControlIOExchange(ControlIODriver driver)
    {
        foreach (string pairs in new[] { "bitInputs", "bitOutputs", "floatInputs", "floatOutputs", "intInputs", "intOutputs" })
            foreach (object pair in (IEnumerable)typeof(ControlIODriver).GetField(pairs, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(driver))
                Call(pair, "Update");
        ControlIO.Engine.MemoryMap.Instance.Update();
    }
}
