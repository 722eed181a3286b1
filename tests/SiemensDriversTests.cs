using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using Dorrerix.PLCSIMPlusConnector;
using MHJSW.ComDrvS7V6_Net;
using S7PROSIMLib;
using Siemens_TCP;
using UnityEngine;
using Xunit;

/// <summary>
/// The Siemens S7/LOGO, S7-PLCSIM and DORRERIX drivers, begun behind the licence check: the scene's driver
/// component, set up from the console and the scene, then the steps that run once the check has passed.
/// </summary>
public class SiemensDriversTests
{
    static readonly Version Current = new Version(2, 5, 6);

    static object Step(object driver, string name, params object[] args)
    {
        return driver.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(driver, args);
    }

    /// <summary>
    /// Two worker cycles, each with the progress report that follows it on the main thread: the first report takes
    /// the points' inputs, which the second cycle sends; the outputs read in the first reach the points at once.
    /// </summary>
    static void TwoCycles(object driver)
    {
        for (int i = 0; i < 2; i++)
        {
            Step(driver, "CheckForResizes");
            Step(driver, "DoReadWriteOperations");
            Step(driver, "CheckForResizes");
            Step(driver, "BgWorker_ProgressChanged", null, null);
        }
    }

    static XmlNode Scene(string driverXml)
    {
        var doc = new XmlDocument();
        doc.LoadXml("<Drivers>" + driverXml + "</Drivers>");
        return doc.DocumentElement;
    }

    /// <summary>The messages the driver shows, delivered on the next frame.</summary>
    static List<string> Messages()
    {
        var messages = new List<string>();
        DriverManager.Instance.DriverMessageSent += (title, message, isError) => messages.Add(message);
        return messages;
    }

    [Fact]
    public void AnS71200SeesTheInputsInItsIAreaAndHandsItsQAreaToTheOutputs()
    {
        TestScene.Load();
        SimulatedS7Plc plc = SimulatedS7Plc.Add("127.0.0.1");
        var driver = DriverManager.Instance.SiemensS71200S71500TCPDriver;
        TestScene.Type("drivers.siemens_s71200_s71500.ip_address = r'127.0.0.1'", "drivers.siemens_s71200_s71500.plc_type = 0");
        driver.Deserialize(Scene("<SiemensS71200S71500TCP><S7Properties UseWords='True' /><PointIOOffset BitInputOffset='2' BitOutputOffset='3' NumericInputOffset='20' NumericOutputOffset='30' /></SiemensS71200S71500TCP>"), Current);
        var bitIn = new BitInput("$In");
        var intIn = new IntInput("$Count");
        var bitOut = new BitOutput("$Out");
        var intOut = new IntOutput("$Speed");
        driver.ChangeBitInput(9, bitIn);
        driver.ChangeNumericInput(1, intIn);
        driver.ChangeBitOutput(10, bitOut);
        driver.ChangeNumericOutput(1, intOut);

        Step(driver, "StartConnection");
        bitIn.Value = true;
        intIn.Value = -2;
        plc.Write((byte)ComDrvS7Area.Outputs, 3, new byte[] { 0x00, 0x04 });
        plc.Write((byte)ComDrvS7Area.Outputs, 32, new byte[] { 0x01, 0x2C });
        TwoCycles(driver);

        Assert.True(driver.Connected);
        Assert.Equal(new byte[] { 0x00, 0x02 }, plc.Read((byte)ComDrvS7Area.Inputs, 2, 2));
        Assert.Equal(new byte[] { 0x00, 0x00, 0xFF, 0xFE }, plc.Read((byte)ComDrvS7Area.Inputs, 20, 4));
        Assert.True(bitOut.Value);
        Assert.Equal(300, intOut.Value);
    }

    [Fact]
    public void ALogoExchangesThroughItsVariableMemoryWithItsScaleFactor()
    {
        TestScene.Load();
        SimulatedS7Plc plc = SimulatedS7Plc.Add("127.0.0.1");
        var driver = DriverManager.Instance.SiemensLOGOTCPDriver;
        TestScene.Type("drivers.siemens_logo.ip_address = r'127.0.0.1'");
        driver.Deserialize(Scene("<SiemensLOGOTCP><LOGOProperties WriteDiscreteToVM='True' WriteNumericToVM='True' ScaleFactor='10' /></SiemensLOGOTCP>"), Current);
        var bitIn = new BitInput("$In");
        var level = new FloatInput(0f, 10f, "$Level");
        var bitOut = new BitOutput("$Out");
        var valve = new FloatOutput(0f, 10f, "$Valve");
        driver.ChangeBitInput(0, bitIn);
        driver.ChangeNumericInput(0, level);
        driver.ChangeBitOutput(1, bitOut);
        driver.ChangeNumericOutput(0, valve);

        Step(driver, "StartConnection");
        bitIn.Value = true;
        level.Value = 2.5f;
        plc.Write((byte)ComDrvS7Area.VM, 100, new byte[] { 0x02 });
        plc.Write((byte)ComDrvS7Area.VM, 300, new byte[] { 0x00, 75 });
        TwoCycles(driver);

        Assert.Equal(new byte[] { 0x01 }, plc.Read((byte)ComDrvS7Area.VM, 0, 1));
        Assert.Equal(new byte[] { 0x00, 25 }, plc.Read((byte)ComDrvS7Area.VM, 200, 2));
        Assert.True(bitOut.Value);
        Assert.Equal(7.5f, valve.Value);
    }

    [Fact]
    public void LogoNumericCountsAreBoundByTheVariableMemoryLeftAfterTheirOwnOffset()
    {
        TestScene.Load();
        var driver = DriverManager.Instance.SiemensLOGOTCPDriver;
        driver.WriteNumericToVariableMemory = true;

        driver.NumericInputOffset = 400;
        driver.NumericOutputOffset = 800;
        driver.NumericInputCount = 64;
        driver.NumericOutputCount = 64;

        Assert.Equal(64, driver.NumericInputCount);
        Assert.Equal(25, driver.NumericOutputCount);
    }

    [Fact]
    public void AConnectWhereNoPlcAnswersOrToAnotherSlotShowsTheDriversError()
    {
        TestScene.Load();
        SimulatedS7Plc.Clear();
        var driver = DriverManager.Instance.SiemensS7300S7400TCPDriver;
        List<string> messages = Messages();
        TestScene.Type("drivers.siemens_s7300_s7400.ip_address = r'127.0.0.1'");

        Step(driver, "StartConnection");
        EngineLoop.Frame();
        Assert.False(driver.Connected);
        Assert.True(driver.HasError);
        Assert.Equal("ComDrvS7 Error #10:No PLC answers at this address", messages[^1]);

        SimulatedS7Plc.Add("127.0.0.1", rack: 0, slot: 3);
        TestScene.Type("drivers.siemens_s7300_s7400.slot = 4");
        Step(driver, "StartConnection");
        EngineLoop.Frame();
        Assert.Equal("$DW_DRIVER_Message_FailedToConnect_Siemens_Common", messages[^1]);

        TestScene.Type("drivers.siemens_s7300_s7400.slot = 3");
        Step(driver, "StartConnection");
        Assert.True(driver.Connected);
    }

    [Fact]
    public void TheClassicPlcsimBackEndExchangesBitsAndWordsAtTheShiftedOffsetsOfAnOldScene()
    {
        TestScene.Load();
        S7ProSimSimulator.Reset();
        var driver = DriverManager.Instance.SiemensS7PLCSIMDriver;
        TestScene.Type("drivers.siemens_s7plcsim.plc_type = 2");
        driver.Deserialize(Scene("<SiemensS7PLCSIMV5><Properties UseWords='True' BitInputOffset='1' BitOutputOffset='2' NumericInputOffset='4' NumericOutputOffset='8' /></SiemensS7PLCSIMV5>"), new Version(1, 2, 0));
        var bitIn = new BitInput("$In");
        var intIn = new IntInput("$Count");
        var bitOut = new BitOutput("$Out");
        var intOut = new IntOutput("$Speed");
        driver.ChangeBitInput(3, bitIn);
        driver.ChangeNumericInput(0, intIn);
        driver.ChangeBitOutput(8, bitOut);
        driver.ChangeNumericOutput(1, intOut);

        Step(driver, "StartConnection");
        bitIn.Value = true;
        intIn.Value = -2;
        S7ProSimSimulator.Outputs[3] = 0x01;
        S7ProSimSimulator.Outputs[110] = 0x01;
        S7ProSimSimulator.Outputs[111] = 0x2C;
        TwoCycles(driver);

        Assert.Equal(104, driver.NumericInputOffset);
        Assert.Equal(0x08, S7ProSimSimulator.Inputs[1]);
        Assert.Equal(new byte[] { 0xFF, 0xFE }, S7ProSimSimulator.Inputs[104..106]);
        Assert.True(bitOut.Value);
        Assert.Equal(300, intOut.Value);
    }

    [Fact]
    public void TheAdvancedPlcsimBackEndExchangesBitsAndDoubleWordsWithTheNamedInstance()
    {
        TestScene.Load();
        S7PLCSIMAdvancedInstance plc = S7PLCSIMAdvancedSimulation.StartInstance("line1");
        var driver = DriverManager.Instance.SiemensS7PLCSIMDriver;
        TestScene.Type("drivers.siemens_s7plcsim.plc_type = 3", "drivers.siemens_s7plcsim.instance_name = 'line1'");
        var bitIn = new BitInput("$In");
        var level = new FloatInput(0f, 10f, "$Level");
        var bitOut = new BitOutput("$Out");
        var intOut = new IntOutput("$Speed");
        driver.ChangeBitInput(1, bitIn);
        driver.ChangeNumericInput(0, level);
        driver.ChangeBitOutput(0, bitOut);
        driver.ChangeNumericOutput(0, intOut);

        Step(driver, "StartConnection");
        bitIn.Value = true;
        level.Value = 2.5f;
        int numericIn = driver.NumericInputOffset;
        plc.Outputs[0] = 0x01;
        plc.Outputs[driver.NumericOutputOffset + 3] = 0x07;
        TwoCycles(driver);
        S7PLCSIMAdvancedSimulation.StopInstance("line1");

        Assert.True(driver.Connected);
        Assert.Equal(0x02, plc.Inputs[0]);
        Assert.Equal(new byte[] { 0x40, 0x20, 0x00, 0x00 }, plc.Inputs[numericIn..(numericIn + 4)]);
        Assert.True(bitOut.Value);
        Assert.Equal(7, intOut.Value);
    }

    [Fact]
    public void ThePlusBackEndNeedsOneSimulatorProcessAndStopsAtTheConnectorsInfoFileCheck()
    {
        TestScene.Load();
        var driver = DriverManager.Instance.SiemensS7PLCSIMDriver;
        List<string> messages = Messages();

        Step(driver, "StartConnection");
        EngineLoop.Frame();
        Assert.Equal("$DW_DRIVER_Message_FailedToConnect_S7PLCSIM_DORRERIX_NotStarted", messages[^1]);

        string host = Path.Combine(TestScene.Home, "Siemens.Simatic.PlcSim.VplcHost");
        File.CreateSymbolicLink(host, "/bin/sleep");
        using (Process simulator = Process.Start(host, "30"))
        {
            try
            {
                driver.Connect();
                Step(driver, "StartConnection");
            }
            finally
            {
                simulator.Kill();
            }
        }
        EngineLoop.Frame();
        Assert.Equal("File dorrerix.systemio.info not found.", messages[^1]);
        Assert.True(driver.HasError);
        Assert.False(driver.Connected);
    }

    [Fact]
    public void AConnectAttemptStartsFromNoAddresses()
    {
        var connector = new PlcSimConnector { InputsStartAddr = 0, OutputsStartAddr = 5000 };

        Assert.Equal(ConnectorResult.PlcSimAccessError, connector.Connect(Environment.ProcessId, PlcSimType.S71500, false, 100));
        Assert.Equal(0UL, connector.OutputsStartAddr);
    }

    [Fact]
    public void DorrerixWritesInputsIntoTheEImageAndReadsOutputsFromTheAImage()
    {
        TestScene.Load();
        var driver = DriverManager.Instance.DORRERIXDriver;
        nint e = DORRERIXDriver.S7AG_GetPeriEPtr();
        nint a = DORRERIXDriver.S7AG_GetPeriAPtr();
        Marshal.WriteByte(a, 1, 0x04);
        Marshal.WriteByte(a, 100, 0x01);
        Marshal.WriteByte(a, 101, 0x2C);

        driver.enabled = true;
        Step(driver, "WriteDiscrete", new byte[] { 0x05, 0x80 }, driver.BitInputOffset);
        Step(driver, "WriteInt", -2, driver.NumericInputOffset + 2);

        Assert.True(driver.Connected);
        Assert.Equal(new byte[] { 0x00, 0x04 }, (byte[])Step(driver, "ReadDiscrete", 2, driver.BitOutputOffset));
        Assert.Equal(300, (int)Step(driver, "ReadInt", driver.NumericOutputOffset));
        Assert.Equal(0x80, Marshal.ReadByte(e, 1));
        Assert.Equal(0xFE, Marshal.ReadByte(e, 103));

        driver.BitInputOffset = 8;
        Assert.Equal(0x00, Marshal.ReadByte(e, 1));
        driver.enabled = false;
        Assert.Equal(0x00, Marshal.ReadByte(e, 103));
        Assert.False(driver.Connected);
    }
}
