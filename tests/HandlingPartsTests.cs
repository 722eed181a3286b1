using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;
using static PartBench;

public class HandlingPartsTests
{
    [Fact]
    public void AnElevatorLiftsItsPlatformToTheVoltageAndReportsItsBeams()
    {
        Scene();
        Elevator lift = Part<Elevator>(e =>
        {
            e.platform = e.platformMesh = Slider(e, "Platform", Vector3.zero, Vector3.up, 0f, 2f).transform;
            Transform rolls = Node(e, "Rolls", Vector3.up * 0.1f);
            Add<BtCylinderShape>(Node(rolls, "Roll")).radius = 0.05f;
            Set(e.rollsRB = Add<BtRigidBody>(rolls), "isKinematic", true);
            (e.enterSensorOrigin, e.exitSensorOrigin) = (Node(e, "Enter", Vector3.right * 5f), Node(e, "Exit", new Vector3(5f, 0f, 2f)));
        }, typeof(ElevatorAnalogue));
        Body(null, "Box", new Vector3(5.5f, 0f, 0f), Vector3.one * 0.1f, 0f);
        Body(null, "Mirror", new Vector3(5.5f, 0f, 2f), Vector3.one * 0.1f, 0f, ShapeMaterial.mirror);
        Run();

        Point<FloatOutput>(lift, "PlatformVoltage").Value = 5f;
        Seconds(4f);

        Assert.Equal(1f, lift.platform.position.y, 2);
        Assert.Equal(5f, Point<FloatInput>(lift, "PlatformCurrentPos").Value, 1);
        Assert.False(Point<BitInput>(lift, "EnterSensor").Value);
        Assert.True(Point<BitInput>(lift, "ExitSensor").Value);
    }

    static StackerCrane Crane(System.Type mode) => Part<StackerCrane>(c =>
    {
        c.cart = Slider(c, "Cart", Vector3.zero, Vector3.forward, 0f, 10f).transform;
        c.platform = Slider(c, "Platform", Vector3.right * 2f, Vector3.up, 0f, 5f).transform;
        c.middleForks = Slider(c, "MiddleForks", Vector3.right * 4f, Vector3.right, -1f, 1f).transform;
        c.topForks = Slider(c, "TopForks", Vector3.right * 6f, Vector3.right, -1f, 1f).transform;
    }, mode);

    [Fact]
    public void AStackerCraneSentToSlot10StopsThereWithItsForksCentred()
    {
        Scene();
        StackerCrane crane = Crane(typeof(StackerCraneNumerical));
        Run();
        bool Moving() => Point<BitInput>(crane, "CartMoving").Value | Point<BitInput>(crane, "PlatformMoving").Value;

        Point<IntOutput>(crane, "TargetPosition").Value = 10;
        Seconds(0.5f);
        Assert.True(Moving());
        Assert.True(Until(() => !Moving()));

        Assert.Equal(1.5f, crane.cart.position.z, 3);
        Assert.Equal(1.375f, crane.platform.position.y, 3);
        Assert.True(Point<BitInput>(crane, "MiddleLimit").Value);
    }

    [Fact]
    public void AStackerCranesDigitalAnalogueModeLoadsAFileOlderThanVersion2()
    {
        Scene();
        StackerCrane crane = Crane(typeof(StackerCraneDA));
        string names = "Middle ToLeft ToRight Cart Platform Left Right Across Up";
        string P(string kind, int i) => $"<{kind} Name='{names.Split(' ')[i]}' Address='{i}' OpenCircuit='False' ShortCircuit='False' UseForcedValue='False'/>";
        string G(params string[] points) => "<GroupIO>" + string.Concat(points) + "</GroupIO>";
        var file = new XmlDocument();
        file.LoadXml("<Object><ComponentIO CurrentOperatingMode='0'/><OperatingMode>" + G(P("BinaryInput", 0), P("BinaryOutput", 1), P("BinaryOutput", 2))
            + G(P("AnalogueOutput", 3)) + G(P("AnalogueOutput", 4)) + G(P("BinaryInput", 5)) + G(P("BinaryInput", 6)) + G(P("AnalogueInput", 7))
            + G(P("AnalogueInput", 8)) + "</OperatingMode></Object>");

        crane.Deserialize(file.DocumentElement, new System.Version(1, 9));

        string[] keys = { "MiddleLimit", "ForksToLeft", "ForksToRight", "CartVoltage", "PlatformVoltage", "LeftLimit", "RightLimit", "HorizontalDistance", "VerticalDistance" };
        Assert.Equal(names, string.Join(" ", keys.Select(k => Point<PointIO>(crane, k).Name)));
    }

    [Fact]
    public void APickAndPlaceMovesTurnsItsGripperAndLiftsABoxByItsSuctionCups()
    {
        Scene();
        Body(null, "Floor", new Vector3(0f, 1.2845f, 1f), new Vector3(1f, 0.05f, 1f), 0f);
        BtRigidBody box = Body(null, "Box", new Vector3(0f, 1.3845f, 1f), new Vector3(0.1f, 0.05f, 0.1f), 1f, ShapeMaterial.plasticRawMaterial);
        PickNPlace pnp = Part<PickNPlace>(p =>
        {
            p.beam = Slider(p, "Beam", Vector3.up * 2f, Vector3.forward, 0f, 2f).transform;
            p.head = Slider(p, "Head", Vector3.up * 2f, Vector3.right, 0f, 1f, Rb(p.beam)).transform;
            p.picker = Slider(p, "Picker", Vector3.up * 2f, Vector3.down, 0f, 1f, Rb(p.head)).transform;
            p.gripper = Hinge(p, "Gripper", Vector3.up * 2f, 0f, 90f, Rb(p.picker)).transform;
            p.boxDetectorOrigin = Node(p.gripper, "Detector", Vector3.down * 0.065f);
            p.boxDetectorOrigin.localRotation = Quaternion.Euler(180f, 0f, 0f);
            p.detectableMaterials = new[] { ShapeMaterial.plasticRawMaterial };
        }, typeof(PickNPlaceDA));
        Run();

        Point<FloatOutput>(pnp, "BeamVoltage").Value = 5f;
        Point<BitOutput>(pnp, "TurnGripper").Value = true;
        Seconds(0.3f);
        Assert.False(Point<BitInput>(pnp, "GripperLimit").Value);
        Seconds(1.2f);
        Assert.True(Point<BitInput>(pnp, "GripperLimit").Value);
        Assert.Equal(5f, Point<FloatInput>(pnp, "BeamDistance").Value, 1);

        Point<FloatOutput>(pnp, "PickerVoltage").Value = 5f;
        Seconds(1f);
        Assert.True(Point<BitInput>(pnp, "BoxDetected").Value);
        Point<BitOutput>(pnp, "Grab").Value = true;
        Seconds(0.2f);
        Point<FloatOutput>(pnp, "PickerVoltage").Value = 0f;
        Seconds(1f);
        Assert.Equal(1.8845f, box.transform.position.y, 2);
        Point<BitOutput>(pnp, "Grab").Value = false;
        Seconds(1f);
        Assert.Equal(1.3845f, box.transform.position.y, 2);
    }

    [Fact]
    public void ATwoAxisPickAndPlaceCarriesAnItemAndTurnsItAQuarter()
    {
        Scene();
        Body(null, "Floor", new Vector3(0f, 1.2497f, 0f), new Vector3(1f, 0.05f, 1f), 0f);
        BtRigidBody item = Body(null, "Item", new Vector3(0f, 1.3497f, 0.1f), new Vector3(0.05f, 0.05f, 0.15f), 1f, ShapeMaterial.plasticRawMaterial);
        TwoAxisPickNPlace pnp = Part<TwoAxisPickNPlace>(p =>
        {
            p.arm = Slider(p, "Arm", Vector3.up * 2f, Vector3.right, 0f, 1f).transform;
            p.picker = Slider(p, "Picker", Vector3.up * 2f, Vector3.down, 0f, 0.5f, Rb(p.arm)).transform;
            p.rotor = Hinge(p, "Rotor", Vector3.up * 2f, 0f, 0f, Rb(p.picker), 90f).transform;
            p.gripper = Hinge(p, "Gripper", Vector3.up * 2f, 0f, 0f, Rb(p.rotor), 90f).transform;
            p.detectorOrigin = Node(p.gripper, "Detector", Vector3.down * 0.1f);
            p.detectableMaterials = new[] { ShapeMaterial.plasticRawMaterial };
        }, typeof(TwoAxisPickNPlaceBinary));
        Run();

        Point<BitOutput>(pnp, "MovePicker").Value = true;
        Seconds(0.5f);
        Assert.True(Point<BitInput>(pnp, "ItemDetected").Value);
        Point<BitOutput>(pnp, "Grab").Value = true;
        Seconds(0.2f);
        Point<BitOutput>(pnp, "MovePicker").Value = false;
        Point<BitOutput>(pnp, "RotateArmLeft").Value = true;
        Seconds(0.5f);
        Assert.True(Point<BitInput>(pnp, "RotatingArm").Value);
        Seconds(1f);

        Assert.False(Point<BitInput>(pnp, "RotatingArm").Value);
        Assert.InRange(Vector3.Distance(new Vector3(0.1f, 1.85f, 0f), item.transform.position), 0f, 0.01f);
        Assert.Equal(90f, item.transform.eulerAngles.y, 0);
    }

    [Fact]
    public void APalletizerStepsItsElevatorAndReportsItsPusherAndSensor()
    {
        Scene();
        Palletizer pal = Part<Palletizer>(p =>
        {
            p.turner = Hinge(p, "Turner", Vector3.zero, 0f, 90f).transform;
            p.pusher = Slider(p, "Pusher", Vector3.right, Vector3.forward, 0f, 1f, null, false).transform;
            p.clamper1 = Slider(p, "Clamper1", Vector3.right * 2f, Vector3.right, 0f, 0.2f, null, false).transform;
            p.clamper2 = Slider(p, "Clamper2", Vector3.right * 3f, Vector3.left, 0f, 0.2f, null, false).transform;
            p.stripperPlate1 = Slider(p, "Plate1", Vector3.right * 4f, Vector3.right, 0f, 0.5f).transform;
            p.stripperPlate2 = Slider(p, "Plate2", Vector3.right * 5f, Vector3.left, 0f, 0.5f).transform;
            p.elevator = Slider(p, "Elevator", Vector3.right * 6f, Vector3.up, 0f, 2f).transform;
            p.beltRB = p.transform;
            (p.beltRBK, p.chainsRBK) = (Body(p, "Belt", Vector3.right * 7f, Vector3.one * 0.1f, 0f), Body(p, "Chains", Vector3.right * 8f, Vector3.one * 0.1f, 0f));
            (p.elavatorFrontSensor, p.elevatorBackSensor) = (Node(p, "Front", Vector3.right * 10f), Node(p, "Back", new Vector3(10f, 0f, 2f)));
        }, typeof(PalletizerDoubleBinary));
        Body(null, "Box", new Vector3(10.3f, 0f, 0f), Vector3.one * 0.1f, 0f);
        Run();

        Point<BitOutput>(pal, "ElevatorUp").Value = true;
        Point<BitOutput>(pal, "Pusher").Value = true;
        Seconds(0.05f);
        Assert.True(Point<BitInput>(pal, "ElevatorMoving").Value);
        Assert.False(Point<BitInput>(pal, "PusherLimit").Value);
        Seconds(3f);

        Assert.False(Point<BitInput>(pal, "ElevatorMoving").Value);
        Assert.Equal(0.125f, pal.elevator.position.y, 3);
        Assert.True(Point<BitInput>(pal, "PusherLimit").Value);
        Assert.True(Point<BitInput>(pal, "ElevatorFrontLimit").Value);
        Assert.False(Point<BitInput>(pal, "ElevatorBackLimit").Value);
    }
}
