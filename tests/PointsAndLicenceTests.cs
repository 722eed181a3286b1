using EngineIO;
using FactoryIO.Scripting;
using UnityEngine;
using Xunit;

public class PointsAndLicenceTests
{
    [Fact]
    public void APartsInputIsSeenThroughTheMemoryMapAndTheDriverManagersRegistry()
    {
        TestScene.Load();
        var sensor = new BitInput("$Sensor");
        sensor.GetFreeMemory();

        sensor.Value = true;

        Assert.Same(sensor, DriverManager.Instance.GetPointIO(sensor.Key));
        Assert.True(MemoryMap.Instance.GetBit(sensor.Address, MemoryType.Input).Value);
        sensor.Reset();
        Assert.Null(DriverManager.Instance.GetPointIO(sensor.Key));
    }

    [Fact]
    public void AForcedOutputAndAnOpenCircuitChangeWhatTheOtherSideSees()
    {
        TestScene.Load();
        var actuator = new BitOutput("$Actuator");
        var sensor = new FloatInput(0f, 10f, "$Level");
        actuator.GetFreeMemory();
        sensor.GetFreeMemory();

        MemoryMap.Instance.GetBit(actuator.Address, MemoryType.Output).Value = false;
        actuator.ForcedValue = true;
        actuator.UseForcedValue = true;
        sensor.Value = 7.5f;
        sensor.OpenCircuit = true;
        sensor.Value = 7.5f;

        Assert.True(actuator.Value);
        Assert.Equal(0f, sensor.Value);
        Assert.Equal(0f, MemoryMap.Instance.GetFloat(sensor.Address, MemoryType.Input).Value);
        actuator.UseForcedValue = false;
        Assert.False(actuator.Value);
    }

    [Fact]
    public void WithoutALicenceNoDriverCanBeChosenAndNoSceneSaved()
    {
        TestScene.Load();
        var license = TestScene.Get<License>();

        DriverManager.Instance.CurrentDriver = DriverManager.Driver.ModbusTCPServer;

        Assert.False(license.Data.Valid);
        Assert.Equal(DriverManager.Driver.None, DriverManager.Instance.CurrentDriver);
        Assert.False(TestScene.Get<Scene>().Save("first", "", SavedScene.Type.MySavedScene));
        Assert.Empty(System.IO.Directory.GetFiles(TestScene.Get<Scene>().MyScenes.Path));
    }
}
