using System.Linq;
using UnityEngine;
using Xunit;
using static PartBench;

public class ProcessPartsTests
{
    [Fact]
    public void ATankFillsThroughItsTopValveUnderRisingPressureAndDischargesThroughItsBottomValve()
    {
        Scene();
        TankComponentIO tank = Part<TankComponentIO>(t =>
        {
            Transform liquid = Node(t, "Liquid");
            LiquidHeightField field = Add<LiquidHeightField>(liquid);
            (field.countX, field.countZ, field.liquidColumnsCount, field.columnSize, field.maxHeight) = (4, 4, 4, 0.5, 1f);
            field.columnsData = Enumerable.Range(0, 4).Select(i => new LiquidColumnData { X = 1 + i / 2, Z = 1 + i % 2, Liquid = true, Vertices = new int[0] }).ToArray();
            Add<MeshFilter>(liquid).mesh = new Mesh();
            (t.topValve, t.bottomValve, t.capacitanceLevelMeter) = (Add<TopValve>(liquid), Add<BottomValve>(liquid), Add<CapacitanceLevelMeter>(liquid));
            (t.topValve.indexX, t.topValve.indexZ, t.bottomValve.indexX, t.bottomValve.indexZ) = (1, 1, 2, 2);
            (t.capacitanceLevelMeter.indexX, t.capacitanceLevelMeter.indexZ) = (1, 2);
            t.topValve.indicator = t.bottomValve.indicator = Node(t, "Indicator");
            Add<MeshRenderer>(t.topValve.liquidFall = Add<LiquidFall>(Node(t, "Fall")));
            Add<MeshRenderer>(liquid);
            Add<PressureSensor>(liquid);
        }, typeof(TankAnalogue));
        PressureSensor pressure = tank.GetComponentInChildren<PressureSensor>();
        Run();
        float empty = pressure.value;

        Point<FloatOutput>(tank, "FillValve").Value = 10f;
        Seconds(4f);
        float level = Point<FloatInput>(tank, "LevelMeter").Value;
        Assert.InRange(level, 0.5f, 10f);
        Assert.Equal(0f, Point<FloatInput>(tank, "FlowMeter").Value);
        Assert.True(pressure.value > empty);

        Point<FloatOutput>(tank, "FillValve").Value = 0f;
        Point<FloatOutput>(tank, "DischargeValve").Value = 10f;
        Seconds(0.5f);
        Assert.True(Point<FloatInput>(tank, "FlowMeter").Value > 0f);
        Seconds(3f);
        Assert.True(Point<FloatInput>(tank, "LevelMeter").Value < level);
    }

    [Fact]
    public void AConveyorScaleWeighsTheItemOnItsBelt()
    {
        Scene();
        ConveyorScale scale = Part<ConveyorScale>(c =>
        {
            BtSliderConstraint mount = Slider(c, "Belt", Vector3.zero, Vector3.up, 0f, 0f, null, false);
            Set(c.beltRB = Rb(mount), "mass", 41f);
            c.belt = Add<BtLinearConveyorBelt>(mount);
            c.GetComponent<ConveyorScaleDefault>().maxWeight = 20f;
        }, typeof(ConveyorScaleDefault));
        Run();
        Seconds(0.5f);
        Assert.Equal(0f, Point<FloatInput>(scale, "Weight").Value);

        Body(null, "Item", Vector3.up * 0.2f, Vector3.one * 0.1f, 10f);
        Seconds(1f);

        Assert.Equal(5f, Point<FloatInput>(scale, "Weight").Value, 2);
    }
}
