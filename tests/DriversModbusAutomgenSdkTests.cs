using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EngineIO;
using FactoryIO.Scripting;
using Modbus;
using UnityEngine;
using Xunit;

/// <summary>
/// The driver manager, the Modbus TCP server and client, Automgen and the SDK memory map. The drivers run behind the
/// licence check, which stays: the tests run the steps a driver runs once the check has passed (its connection step,
/// its worker's read/write step and its progress handler on the main thread, or the map update of the SDK driver).
/// </summary>
public class DriversModbusAutomgenSdkTests
{
    [Fact]
    public void AModbusClientReadsTheInputsTheServerDriverPublishesAndWritesItsOutputs()
    {
        TestScene.Load();
        var driver = DriverManager.Instance.ModbusTCPServerDriver;
        var (sensor, level, actuator, speed) = MapPoints(driver);
        driver.Port = FreePort();
        Step(driver, "StartConnection");
        sensor.Value = true;
        level.Value = 2.5f;
        Cycles(driver, 2);

        using var client = new TcpClient("127.0.0.1", driver.Port);
        NetworkStream stream = client.GetStream();
        Assert.Equal(new byte[] { 2, 2, 0x04, 0 }, Request(stream, 1, 2, 0, 16));      // discrete input 2
        Assert.Equal(new byte[] { 4, 2, 0, 250 }, Request(stream, 1, 4, 1, 1));        // input register 1 = 2.5 x 100
        Request(stream, 1, 5, 3, 0xFF00);                                              // coil 3 on
        Request(stream, 1, 6, 0, 0xFFF6);                                              // holding register 0 = -10
        Cycles(driver, 1);

        Assert.True(actuator.Value);
        Assert.Equal(-10, speed.Value);
        Assert.Equal(new byte[] { 0x82, 0x0B }, Request(stream, 9, 2, 0, 16));         // no unit 9
        Assert.Equal(new byte[] { 0x83, 0x02 }, Request(stream, 1, 3, 65535, 2));      // past the last address
        Assert.Equal(Dns.GetHostName(), driver.DNS);
        Step(driver, "StopConnection");
    }

    [Fact]
    public void AServerDriverWhoseAddressesRunPastTheDatastoreStopsAndFlagsTheError()
    {
        TestScene.Load();
        var driver = DriverManager.Instance.ModbusTCPServerDriver;
        driver.Port = FreePort();
        driver.BitInputOffset = 65530;
        Step(driver, "StartConnection");

        Cycles(driver, 1);

        Assert.True(driver.HasError);
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", driver.Port));
    }

    [Fact]
    public void TheClientDriverExchangesBothWaysWithAModbusServerAndFlagsItsLoss()
    {
        TestScene.Load();
        var driver = DriverManager.Instance.ModbusTCPClientDriver;
        var (sensor, level, actuator, speed) = MapPoints(driver);
        var plc = new Datastore(1);
        driver.Port = FreePort();
        var server = new ModbusSlaveTCP(new[] { plc }, IPAddress.Loopback, driver.Port);
        server.StartListen();
        Step(driver, "StartConnection");
        sensor.Value = true;
        level.Value = 1.5f;
        plc.DiscreteInputs[3] = true;
        plc.InputRegisters[0] = 0xFFF6;

        Cycles(driver, 2);

        Assert.True(plc.Coils[2]);
        Assert.Equal(150, plc.HoldingRegisters[1]);
        Assert.True(actuator.Value);
        Assert.Equal(-10, speed.Value);
        server.StopListen();
        Cycles(driver, 2);
        Assert.True(driver.HasError);
        Assert.False(driver.MasterConnected);
    }

    [Fact]
    public void AnAutomgenClientGetsTheInputFrameAndItsReplySetsTheOutputsWithProgressOnTheMainThread()
    {
        TestScene.Load();
        var driver = DriverManager.Instance.AutomgenDriver;
        var (sensor, level, actuator, speed) = MapPoints(driver);
        driver.Port = FreePort();
        Step(driver, "StartConnection");
        sensor.Value = true;
        level.Value = 2.5f;
        var progress = new List<(int thread, Exception fault)>();
        BackgroundWorker worker = RunWorker(driver, progress);

        var inputFrame = new byte[36];
        Task client = Task.Run(() =>
        {
            var tcp = new TcpClient("127.0.0.1", driver.Port);
            NetworkStream stream = tcp.GetStream();
            stream.ReadTimeout = 10000;
            var reply = new byte[36];
            reply[0] = 18;
            reply[1] = (byte)'C';
            reply[18] = 0x08;                                   // output bit 3
            reply[20] = 0xF6;                                   // numeric output 0 = -10
            reply[21] = 0xFF;
            do
            {
                stream.ReadExactly(inputFrame);
                stream.Write(reply, 0, 10);                     // the reply in two segments
                Thread.Sleep(20);
                stream.Write(reply, 10, 26);
            }
            while (inputFrame[18] != 0x04 || BitConverter.ToInt16(inputFrame, 22) != 250);   // bit 2, numeric 1 = 2.5 x 100

            // The tool drops the connection while the driver waits for its reply; the next tool is sent the frame first.
            stream.ReadExactly(inputFrame);
            tcp.Client.Close(0);                                // reset, no orderly close
            using var next = new TcpClient("127.0.0.1", driver.Port);
            next.GetStream().ReadTimeout = 10000;
            next.GetStream().ReadExactly(inputFrame);
        });
        Assert.True(Pump(() => client.IsCompleted && actuator.Value));

        worker.CancelAsync();
        Step(driver, "StopConnection");
        Assert.Null(client.Exception);
        Assert.Equal(new byte[] { 18, (byte)'S', 16, 0, 16, 0, 8, 0, 8, 0, 0, 0, 0, 0, 200, 0, 44, 1 }, inputFrame.Take(18));
        Assert.Equal(-10, speed.Value);
        Assert.NotEmpty(progress);
        Assert.All(progress, p => Assert.Equal((Environment.CurrentManagedThreadId, null), p));
    }

    [Fact]
    public void AnotherProgramOnTheMapSeesWhatTheSdkDriverPublishesAndDrivesTheOutputs()
    {
        TestScene.Load();
        var sensor = new BitInput();
        var actuator = new BitOutput();
        sensor.GetFreeMemory();
        actuator.GetFreeMemory();
        sensor.Name = "Entry sensor";
        sensor.Value = true;
        EngineLoop.Frame();
        bool renamed = false;
        DriverManager.Instance.IONamesChanged += () => renamed = true;
        using var program = new MemoryMap(MemoryMap.InstancePath);

        MemoryMap.Instance.Update();
        program.Update();
        program.GetBit(actuator.Address, MemoryType.Output).Value = true;
        program.GetBit(actuator.Address, MemoryType.Output).Name = "Conveyor";
        program.Update();
        MemoryMap.Instance.Update();
        EngineLoop.Frame();

        Assert.True(program.GetBit(sensor.Address, MemoryType.Input).Value);
        Assert.Equal("Entry sensor", program.GetBit(sensor.Address, MemoryType.Input).Name);
        Assert.True(actuator.Value);
        Assert.Equal("Conveyor", actuator.Name);
        Assert.True(renamed);
    }

    [Fact]
    public void AControllerRunsPausesResetsTheSceneAndPicksTheCameraThroughTheBuiltInPoints()
    {
        TestScene.Load();
        var mediator = TestScene.Get<ContextMediator>();
        var cameras = TestScene.Get<CameraManager>();
        cameras.SavePosition("Front");
        cameras.SavePosition("Top");
        using var controller = new MemoryMap(MemoryMap.InstancePath);
        void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                controller.Update();
                MemoryMap.Instance.Update();
                EngineLoop.Frame();
            }
            MemoryMap.Instance.Update();
            controller.Update();
        }

        controller.GetBit(496, MemoryType.Output).Value = true;
        controller.GetInt(240, MemoryType.Output).Value = 1;
        Frames(2);
        Assert.Equal(Contexts.Run, mediator.Current);
        Assert.True(controller.GetBit(496, MemoryType.Input).Value);
        Assert.Equal(BtDiscreteDynamicsWorld.Instance.EffectiveTimeScale, controller.GetFloat(240, MemoryType.Input).Value);
        Assert.Equal(1, cameras.CameraPositionIndex);

        controller.GetBit(497, MemoryType.Output).Value = true;
        Frames(2);
        Assert.True(controller.GetBit(497, MemoryType.Input).Value);
        Assert.Equal(0f, controller.GetFloat(240, MemoryType.Input).Value);

        controller.GetBit(498, MemoryType.Output).Value = true;
        Frames(2);
        Assert.True(controller.GetBit(498, MemoryType.Input).Value);
        Assert.False(controller.GetBit(496, MemoryType.Input).Value);
        Frames(65);
        Assert.False(controller.GetBit(498, MemoryType.Input).Value);
    }

    [Fact]
    public void TheAlternativeIpcDriverMirrorsThePointsIntoTheMapAnotherProgramOpens()
    {
        TestScene.Load();
        var sensor = new BitInput();
        var valve = new FloatOutput(0f, 10f, null);
        sensor.GetFreeMemory();
        valve.GetFreeMemory();
        sensor.Name = "Level high";
        DriverManager.Instance.ControlIO2Driver.enabled = true;
        using var program = new ControlIO.Engine.MemoryMap(ControlIO.Engine.MemoryMap.InstancePath);
        sensor.Value = true;
        program.GetFloat(valve.Address, ControlIO.Engine.MemoryType.Register).Value = 4f;
        program.Update();

        Step(DriverManager.Instance.ControlIO2Driver, "Exchange");     // the step its UpdateIO runs once licensed
        Step(DriverManager.Instance.ControlIO2Driver, "Exchange");
        program.Update();

        Assert.True(program.GetBit(sensor.Address, ControlIO.Engine.MemoryType.Coil).Value);
        Assert.Equal("Level high", program.GetBit(sensor.Address, ControlIO.Engine.MemoryType.Coil).Name);
        Assert.Equal(4f, valve.Value);
    }

    [Fact]
    public void ADriversMappingAndSettingsComeBackWhenTheSavedSceneIsLoaded()
    {
        TestScene.Load();
        var scene = TestScene.Get<Scene>();
        var driver = DriverManager.Instance.ModbusTCPServerDriver;
        BitIO run = DriverManager.Instance.GetBitIO().Single(p => p.Address == 496 && p.MemoryType == MemoryType.Input);
        BitIO reset = DriverManager.Instance.GetBitIO().Single(p => p.Address == 498 && p.MemoryType == MemoryType.Output);
        driver.ChangeBitInput(3, run);
        driver.ChangeBitOutput(0, reset);
        driver.BitOutputOffset = 40;
        driver.NumericInputCount = 4;
        driver.ScaleFactor = 10f;
        driver.ToWriteCoils = true;
        string path = Path.Combine(scene.MyScenes.Path, "line.tsim");
        using (var writer = new StreamWriter(path, false, new UTF8Encoding(true)))
        {
            // What Save writes once the licence allows saving.
            typeof(Scene).GetMethod("Serialize", BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new[] { typeof(StreamWriter), typeof(bool), typeof(SavedScene.Type), typeof(string) }, null)
                .Invoke(scene, new object[] { writer, true, SavedScene.Type.MySavedScene, "" });
        }
        driver.ResetProperties();
        driver.ToWriteCoils = false;

        TestScene.Type($"scene.load_from_path(r'{path}')");

        Assert.Same(run, driver.BitInputArray[3]);
        Assert.Same(reset, driver.BitOutputArray[0]);
        Assert.Equal(40, driver.BitOutputOffset);
        Assert.Equal(4, driver.NumericInputCount);
        Assert.Equal(10f, driver.ScaleFactor);
        Assert.True(driver.ToWriteCoils);
    }

    [Fact]
    public void DriverSettingsTypedInTheConsoleAreWrittenToTheConfigOnExitAndReplayedOnTheNextStart()
    {
        TestScene.Load();
        TestScene.Type("drivers.modbustcp_server.port = 1502", "drivers.modbustcp_client.slave_id = 7", "drivers.automgen.auto_connect = False");

        TestScene.Load(TestScene.Home);                         // the program ends and starts again

        Assert.Equal(1502, DriverManager.Instance.ModbusTCPServerDriver.Port);
        Assert.Equal(7, DriverManager.Instance.ModbusTCPClientDriver.SlaveID);
        Assert.False(DriverManager.Instance.AutomgenDriver.AutoConnect);
    }

    /// <summary>
    /// A sensor bit in input slot 2, a 0-10 V level in numeric input slot 1, an actuator bit in output slot 3 and an int
    /// in numeric output slot 0, each bound in the map as a part's points are.
    /// </summary>
    static (BitInput, FloatInput, BitOutput, IntOutput) MapPoints(GenericDriver driver)
    {
        var sensor = new BitInput();
        var level = new FloatInput(0f, 10f, null);
        var actuator = new BitOutput();
        var speed = new IntOutput();
        foreach (PointIO point in new PointIO[] { sensor, level, actuator, speed })
            point.GetFreeMemory();
        driver.ChangeBitInput(2, sensor);
        driver.ChangeNumericInput(1, level);
        driver.ChangeBitOutput(3, actuator);
        driver.ChangeNumericOutput(0, speed);
        return (sensor, level, actuator, speed);
    }

    static object Step(object driver, string step, params object[] args)
    {
        return driver.GetType().GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(driver, args);
    }

    /// <summary>The worker's pass (read/write between resize checks), then its progress handled on the main thread.</summary>
    static void Cycles(BgWorkerServerClientDriver driver, int count)
    {
        for (int i = 0; i < count; i++)
        {
            Step(driver, "CheckForResizes");
            Step(driver, "DoReadWriteOperations");
            Step(driver, "CheckForResizes");
            Step(driver, "BgWorker_ProgressChanged", driver, new ProgressChangedEventArgs(100, null));
        }
    }

    /// <summary>
    /// The driver's passes on a BackgroundWorker started from the main thread, as UpdateIO starts it; the progress
    /// reaches the driver through the frame loop's synchronization context. Each progress call: its thread and fault.
    /// </summary>
    static BackgroundWorker RunWorker(BgWorkerServerClientDriver driver, List<(int, Exception)> progress)
    {
        var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        worker.DoWork += (s, e) =>
        {
            while (!worker.CancellationPending)
            {
                Step(driver, "DoReadWriteOperations");
                worker.ReportProgress(100);
            }
        };
        worker.ProgressChanged += (s, e) =>
        {
            Exception fault = null;
            try { Step(driver, "BgWorker_ProgressChanged", s, e); }
            catch (TargetInvocationException exception) { fault = exception.InnerException; }
            progress.Add((Environment.CurrentManagedThreadId, fault));
        };
        worker.RunWorkerAsync();
        return worker;
    }

    static bool Pump(Func<bool> done) => EngineLoop.RunUntil(() => { Thread.Sleep(2); return done(); }, 3000);

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>One Modbus TCP request with two 16-bit fields; answers the reply's PDU.</summary>
    static byte[] Request(NetworkStream stream, byte unit, byte function, ushort first, ushort second)
    {
        stream.Write(new byte[] { 0, 1, 0, 0, 0, 6, unit, function, (byte)(first >> 8), (byte)first, (byte)(second >> 8), (byte)second });
        var header = new byte[7];
        stream.ReadExactly(header);
        var pdu = new byte[header[5] - 1];
        stream.ReadExactly(pdu);
        return pdu;
    }
}
