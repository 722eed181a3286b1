using System.Collections.Generic;
using FactoryIO.Scripting;
using UnityEngine;
using Xunit;

public class ShellRulesTests
{
    [Fact]
    public void CommandLineSplitsAtTheFirstColonLowersTheNameAndReportsUnknownNames()
    {
        var parser = new CommandLineParser();
        var seen = new List<string>();
        var logged = new List<string>();
        parser.Add("load", value => seen.Add("load=" + value));
        parser.Add("run", value => seen.Add("run=" + (value ?? "null")));
        Application.LogCallback log = (text, stack, type) => logged.Add(text);
        Application.logMessageReceived += log;
        try
        {
            parser.Execute(new[] { "LOAD:C:/scenes/a.scene", "run", "colour:red" });
        }
        finally
        {
            Application.logMessageReceived -= log;
        }

        Assert.Equal(new[] { "load=C:/scenes/a.scene", "run=null" }, seen);
        Assert.Contains("Unrecognized command line option: colour : red", logged);
    }

    [Fact]
    public void AnalogValuesScaleToTheStandardRangeAndBack()
    {
        Assert.Equal(13824, DriverUtils.StandardizeAnalogValue(5f, 0f, 10f, false));
        Assert.Equal(-27648, DriverUtils.StandardizeAnalogValue(-10f, -10f, 10f, true));
        Assert.Equal(50f, DriverUtils.DestandardizeAnalogValue(13824, 0f, 100f, false), 3);
        Assert.Equal(1065353216, DriverUtils.FloatToIntBitWise(1f));
        Assert.Equal(uint.MaxValue, DriverUtils.IntToUintBitWise(DriverUtils.UintToIntBitWise(uint.MaxValue)));
    }

    [Fact]
    public void BitsArePackedLeastSignificantFirst()
    {
        byte[] data = DriverUtils.SetBit(10, true, new byte[2]);
        Assert.Equal(new byte[] { 0x00, 0x04 }, data);
        Assert.True(DriverUtils.GetBit(10, data));
        DriverUtils.SetBit(10, false, data);
        Assert.False(DriverUtils.GetBit(10, data));
        Assert.Equal(new[] { 1, 2, 0 }, DriverUtils.ResizeArray(new[] { 1, 2 }, 3));
    }

    [Fact]
    public void PositionsSnapToVoxelCentresAndRotationsToTheClosestQuarterTurn()
    {
        Assert.Equal(new Vector3Int(-1, 0, 2), Voxel.GetVoxelFromPosition(new Vector3(-0.01f, 0.1f, 0.3f)));
        Assert.Equal(new Vector3(0.0625f, 0.1875f, -0.0625f), Voxel.SnapToVoxel(new Vector3(0.01f, 0.2f, -0.1f)));
        Quaternion snapped = Voxel.GetVoxelRotationFromQuaternion(Quaternion.Euler(0f, 80f, 3f));
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), snapped), 2);
    }
}
