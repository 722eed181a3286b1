using System;
using System.Reflection;
using EngineIO;
using FactoryIO.Scripting;
using UnityEngine;
using Xunit;

/// <summary>
/// Conveyors, sensors and actuators, each built as its prefab would be, with only what its code looks
/// up, and driven through its points the way a controller does, on the physics stand-in.
/// </summary>
public class PartsMotionTests
{
    // A part's root is built inactive, so that its scripts wake together, in the order they were added, once active.
    static GameObject Go(string name, GameObject parent = null, Vector3 at = default)
    {
        var go = new GameObject(name);
        if (parent == null)
        {
            go.SetActive(false);
            at += new Vector3(0f, 1f, 20f);
        }
        go.transform.SetParent(parent?.transform, false);
        go.transform.localPosition = at;
        return go;
    }

    static T Add<T>(GameObject go, Action<T> set = null) where T : Component
    {
        T c = go.AddComponent<T>();
        set?.Invoke(c);
        return c;
    }

    // The part's class first, then its operating mode, as the prefab holds them.
    static T New<T, TMode>(Action<TMode> mode = null) where T : ComponentIO where TMode : OperatingMode
    {
        GameObject go = Go(typeof(T).Name);
        T part = Add<T>(go);
        Add(go, mode);
        return part;
    }

    static T Start<T>(T part) where T : ComponentIO
    {
        part.gameObject.SetActive(true);
        EngineLoop.Frame();
        return part;
    }

    static void Shape(GameObject go, float size, ShapeMaterial material = ShapeMaterial.none, ShapeColor color = ShapeColor.none) =>
        Add<BtBoxShape>(go, s => { s.extents = Vector3.one * size / 2f; s.material = material; s.color = color; });

    // A body saved as kinematic has no mass, so it stands still when the part makes it dynamic.
    static BtRigidBody Body(GameObject go, bool kinematic, float size = 0f)
    {
        if (size > 0f)
            Shape(go, size);
        var rb = go.AddComponent<BtRigidBody>();
        typeof(BtRigidBody).GetField("isKinematic", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(rb, kinematic);
        return rb;
    }

    static GameObject Box(Vector3 at, ShapeMaterial material = ShapeMaterial.plasticRawMaterial, bool dynamic = false, float size = 0.1f)
    {
        GameObject go = Go("Box", null, at);
        Shape(go, size, material);
        Body(go, !dynamic);
        go.SetActive(true);
        return go;
    }

    static GroupIO Group(ComponentIO part, int index) => part.OperatingModes[part.CurrentOperatingMode].GroupsIO[index];

    static void Write(PointIO point, float value)
    {
        if (point is BitOutput)
            MemoryMap.Instance.GetBit(point.Address, MemoryType.Output).Value = value != 0f;
        else if (point is FloatOutput)
            MemoryMap.Instance.GetFloat(point.Address, MemoryType.Output).Value = value;
        else
            MemoryMap.Instance.GetInt(point.Address, MemoryType.Output).Value = (int)value;
    }

    static void Set(ComponentIO part, int group, bool on) => Write(Group(part, group).BinaryOutputs[0], on ? 1f : 0f);

    static bool Read(BitInput point) => MemoryMap.Instance.GetBit(point.Address, MemoryType.Input).Value;
    static float Read(FloatInput point) => MemoryMap.Instance.GetFloat(point.Address, MemoryType.Input).Value;
    static int Read(IntInput point) => MemoryMap.Instance.GetInt(point.Address, MemoryType.Input).Value;
    static bool Bit(ComponentIO part, int group) => Read(Group(part, group).BinaryInputs[0]);

    // The scene has no windows yet, so the UI's share of the switch to Run throws; the parts' share is the event.
    static void Run()
    {
        var mediator = TestScene.Get<ContextMediator>();
        try
        {
            mediator.SetRunContext();
        }
        catch (NullReferenceException)
        {
            mediator.SwitchedToRun.Invoke(mediator);
        }
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Frame();
    }

    static Vector3 Velocity(BtRigidBody rb) => rb.RigidBody.LinearVelocity.ToUnityVector3();

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

    // How many steps an encoder's A/B inputs take in some frames, forwards and backwards in their Gray order.
    static (int, int) EncoderSteps(ComponentIO part, int frames)
    {
        int forwards = 0, backwards = 0, previous = -1;
        GroupIO encoder = part.OperatingModes[part.CurrentOperatingMode].EncoderGroup;
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Frame();
            bool b = Read(encoder.BinaryInputs[0]), a = Read(encoder.BinaryInputs[1]);
            int phase = a ? (b ? 2 : 3) : (b ? 1 : 0);
            int step = previous < 0 ? 0 : (phase - previous + 4) % 4;
            forwards += step == 1 ? 1 : 0;
            backwards += step == 3 ? 1 : 0;
            previous = phase;
        }
        return (forwards, backwards);
    }

    static T Belt<T, TMode>(float size) where T : BeltConveyor where TMode : OperatingMode
    {
        T conveyor = New<T, TMode>();
        Add<AudioSource>(conveyor.gameObject);
        conveyor.beltRenderer = Add<MeshRenderer>(conveyor.gameObject);
        GameObject surface = Go("Belt", conveyor.gameObject);
        conveyor.beltRB = Body(surface, true, size);
        conveyor.belt = Add<BtLinearConveyorBelt>(surface);
        return conveyor;
    }

    [Fact]
    public void ABeltsAnalogueCommandSetsItsSpeedAndItsEncoderCountsForward()
    {
        TestScene.Load();
        var conveyor = Belt<BeltConveyor2M, BeltConveyorAnalogue>(6f);
        Encoder encoder = Add<Encoder>(conveyor.gameObject);
        Start(conveyor);
        GameObject box = Box(new Vector3(0f, 3.06f, -2.5f), dynamic: true);
        encoder.IsEnabled = true;
        Run();

        Write(Group(conveyor, 0).AnalogueOutputs[0], 2.5f);
        Frames(120);
        Vector3 start = box.transform.position;
        (int forwards, int backwards) = EncoderSteps(conveyor, 60);

        // 2.5 V of -10..10 onto -3..3 m/s is 0.75 m/s: 33 encoder steps of 0.0225 m a second.
        Near(Vector3.forward * 0.75f, Velocity(conveyor.beltRB));
        Near(start + Vector3.forward * 0.75f, box.transform.position, 0.02f);
        Assert.InRange(forwards, 32, 34);
        Assert.Equal(0, backwards);
    }

    [Fact]
    public void ASpurConveyorRunsBackOnReverseAloneAndStopsOnBothBits()
    {
        TestScene.Load();
        var conveyor = Start(Belt<StraightSpurBeltConveyor, StraightSpurDoubleBinary>(1f));
        Run();

        Set(conveyor, 1, true);
        Frames(120);
        Near(Vector3.back * 0.6f, Velocity(conveyor.beltRB));

        Set(conveyor, 0, true);
        Frames(120);
        Assert.Equal(Vector3.zero, Velocity(conveyor.beltRB));
    }

    static GameObject Rolls(GameObject parent, float radius)
    {
        GameObject rolls = Go("Rolls", parent);
        for (int i = 0; i < 3; i++)
            Add<BtCylinderShape>(Go("Roll" + i, rolls), c => c.radius = radius);
        return rolls;
    }

    [Fact]
    public void ARollerConveyorsReverseBitRunsItsRollsBackAndItsEncoderCountsBack()
    {
        TestScene.Load();
        var conveyor = New<LoadingConveyor, RollerConveyorDoubleBinary>();
        Encoder encoder = Add<Encoder>(conveyor.gameObject);
        Add<AudioSource>(conveyor.gameObject);
        conveyor.rollsRenderer = Add<MeshRenderer>(conveyor.gameObject);
        conveyor.rollsTransform = Rolls(conveyor.gameObject, 0.05f).transform;
        conveyor.rollsRB = Body(conveyor.rollsTransform.gameObject, true);
        Start(conveyor);
        encoder.IsEnabled = true;
        Run();

        Set(conveyor, 1, true);
        Frames(2);
        (int forwards, int backwards) = EncoderSteps(conveyor, 60);

        Near(Vector3.back * 0.3f, Velocity(conveyor.rollsRB));
        Assert.Equal(0, forwards);
        Assert.InRange(backwards, 12, 14);
    }

    [Fact]
    public void ACurvedConveyorsBitTurnsItsRollsOneWayAboutItsAxis()
    {
        TestScene.Load();
        var conveyor = New<CurvedBeltConveyor, CurvedRollerConveyorDefault>(m => m.ccw = true);
        GameObject go = conveyor.gameObject;
        Add<Encoder>(go);
        Add<AudioSource>(go);
        conveyor.rollsRenderer = Add<MeshRenderer>(go);
        GameObject signs = Go("Struct", go);
        Add<MeshRenderer>(Go("CW", signs));
        Add<MeshRenderer>(Go("CCW", signs));
        conveyor.axis = go.transform;
        conveyor.outerRadius = Go("OuterRadius", go, new Vector3(1.2f, 0f, 0f)).transform;
        conveyor.rollsRB = Body(Go("Rolls", go), true, 1f);
        Start(conveyor);
        Run();

        Set(conveyor, 0, true);
        Frames(3);

        // 0.6 m/s at 1.2 m from the axis.
        Assert.Equal((false, true), (conveyor.ShowCWSign, conveyor.ShowCCWSign));
        Near(Vector3.down * 0.5f, conveyor.rollsRB.RigidBody.AngularVelocity.ToUnityVector3());
    }

    [Fact]
    public void AChainTransferRaisesItsChainToDivertAndLowersItAfter()
    {
        TestScene.Load();
        var transfer = New<ChainTransfer, ChainTransferDefault>();
        GameObject go = transfer.gameObject;
        transfer.chainRenderer = transfer.rollsRenderer = Add<MeshRenderer>(go);
        transfer.rollsAudioSource = Add<AudioSource>(go);
        transfer.platformAudioSource = Add<AudioSource>(Go("PlatformAudio", go));
        transfer.rollsTransform = Rolls(go, 0.05f).transform;
        transfer.rollsRB = Body(transfer.rollsTransform.gameObject, true);
        GameObject platform = Go("Platform", go, new Vector3(0f, 0.1f, 0f));
        transfer.platform = platform.transform;
        transfer.platformRB = Body(platform, true, 0.5f);
        transfer.chain = Add<BtLinearConveyorBelt>(platform);
        Start(transfer);
        Vector3 low = platform.transform.position;
        Run();

        Set(transfer, 0, true);
        Set(transfer, 2, true);
        Frames(60);
        Near(low + Vector3.up * 0.02f, platform.transform.position, 0.001f);
        Near(Vector3.forward * 0.3f, Velocity(transfer.platformRB));
        Near(Vector3.back * 0.3f, Velocity(transfer.rollsRB));

        Set(transfer, 2, false);
        Frames(60);
        Near(low, platform.transform.position, 0.001f);
    }

    // A sensor looking along its root's right axis.
    static T Sensor<T, TMode>(params ShapeMaterial[] materials) where T : Sensor where TMode : OperatingMode
    {
        T sensor = New<T, TMode>();
        sensor.rayOrigin = sensor.transform;
        sensor.detectableMaterials = materials;
        sensor.emissiveRenderer = Add<MeshRenderer>(sensor.gameObject);
        sensor.detectionLineMaterial = new Material(Shader.Find("Standard"));
        return sensor;
    }

    [Fact]
    public void ASensorSeesABoxOfItsMaterialsInItsRangeAndReadsItsDistance()
    {
        TestScene.Load();
        var diffuse = Sensor<DiffusePhotoelectricSensor, SensorBinary>(ShapeMaterial.plasticRawMaterial);
        Add<SensorAnalogue>(diffuse.gameObject);
        Start(diffuse);
        var inductive = Sensor<InductiveSensor, SensorBinary>(ShapeMaterial.metalRawMaterial);
        inductive.transform.position += Vector3.right * 0.7f;
        inductive.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Start(inductive);
        GameObject box = Box(new Vector3(0.35f, 0f, 0f));
        Run();
        Frames(2);

        Assert.True(Bit(diffuse, 0));
        Assert.False(Bit(inductive, 0));
        diffuse.SetOperatingMode(1);
        Frames(2);
        // 0.3 m of 0.06..0.6 m onto 0..10 V; nothing in range reads 10 V.
        Assert.Equal(10f * 0.24f / 0.54f, Read(Group(diffuse, 0).AnalogueInputs[0]), 3);
        box.transform.position += Vector3.up;
        Frames(2);
        Assert.Equal(10f, Read(Group(diffuse, 0).AnalogueInputs[0]), 3);
    }

    [Fact]
    public void ARetroreflectiveSensorSeesItsMirrorUntilABoxCutsTheBeam()
    {
        TestScene.Load();
        var sensor = Start(Sensor<RetroreflectivePhotoelectricSensor, SensorBinary>(ShapeMaterial.mirror, ShapeMaterial.plasticRawMaterial));
        Box(new Vector3(0.55f, 0f, 0f), ShapeMaterial.mirror);
        Frames(2);
        Run();
        Frames(2);
        Assert.True(Bit(sensor, 0));

        Box(new Vector3(0.3f, 0f, 0f));
        Frames(2);
        Assert.False(Bit(sensor, 0));
    }

    [Fact]
    public void ALightArrayAlignedInEditReportsItsCutBeamsAsBits()
    {
        TestScene.Load();
        var array = New<LightArray, LightArrayNumerical>();
        array.emissiveRenderer = Add<MeshRenderer>(array.gameObject);
        array.detectionLineMaterial = new Material(Shader.Find("Standard"));
        array.topBeamOrigin = Go("Top", array.gameObject, new Vector3(0f, 0.35f, 0f)).transform;
        array.bottomBeamOrigin = Go("Bottom", array.gameObject, new Vector3(0f, -0.35f, 0f)).transform;
        Start(array);
        Box(new Vector3(0f, 0f, 1.2f), ShapeMaterial.synchronismChecker, size: 1f);
        Frames(2);
        Run();

        Box(new Vector3(0f, 0.15f, 0.5f), size: 0.25f);
        Frames(2);

        // Beams 1 to 3 from the top, 0.25, 0.15 and 0.05 m up.
        Assert.Equal(0b1110, Read(Group(array, 0).IntegerInputs[0]));
    }

    [Fact]
    public void AVisionSensorGivesTheCodeOfTheItemItSees()
    {
        TestScene.Load();
        var sensor = Sensor<VisionSensor, VisionSensorDetectsAllNumerical>(ShapeMaterial.metalProductBase, ShapeMaterial.plasticProductBase);
        sensor.maxRangeValue = 2f;
        Add<MeshRenderer>(Go("Trigger", Go("PositionAdjuster", sensor.gameObject)));
        GameObject field = Go("Field", sensor.gameObject, new Vector3(1f, 0f, 0f));
        Shape(field, 1f);
        Add<BtTrigger>(field);
        sensor.contents = Add<EmitterRemoverContents>(field);
        Start(sensor);
        GameObject item = Go("Item", null, new Vector3(1f, 0f, 0f));
        Shape(item, 0.2f, ShapeMaterial.metalProductBase, ShapeColor.metal);
        Body(item, true);
        Add<VoxelObject>(item);
        Add<MaterializedItem>(item);
        item.SetActive(true);
        Run();
        Frames(3);

        // 9 is a metal product base.
        Assert.Equal(9, Read(Group(sensor, 0).IntegerInputs[0]));
    }

    [Fact]
    public void AnRfidReaderWritesAndReadsTheTagInFrontOfItAndReportsBadIndexes()
    {
        TestScene.Load();
        var reader = New<RFIDReader, RFIDReaderDefault>();
        reader.emissiveRenderer = Add<MeshRenderer>(reader.gameObject);
        reader.fieldVisualIndicator = Go("Field", reader.gameObject);
        GameObject trigger = Go("Trigger", reader.gameObject);
        Add<BtSphereShape>(trigger, s => s.radius = 0.5f);
        reader.trigger = Add<BtTrigger>(trigger);
        Start(reader);
        GameObject tag = Go("Tag", null, new Vector3(0f, 0f, 0.3f));
        Body(tag, true, 0.05f);
        Add<Transponder>(tag).activityIndicator = Add<MeshRenderer>(Go("Indicator", tag));
        tag.SetActive(true);
        Run();
        GroupIO commands = Group(reader, 0), data = Group(reader, 1);

        void Execute(RFIDReader.Commands command, int index, int value = 0)
        {
            Write(commands.IntegerOutputs[0], (int)command);
            Write(data.IntegerOutputs[1], index);
            Write(data.IntegerOutputs[0], value);
            Write(commands.BinaryOutputs[0], 1f);
            Frames(3);
            Write(commands.BinaryOutputs[0], 0f);
            Frames(2);
        }

        Execute(RFIDReader.Commands.Write, 5, 1234);
        Execute(RFIDReader.Commands.Read, 5);
        // Command number 2, status success, the data read.
        Assert.Equal((2, 0, 1234), (Read(commands.IntegerInputs[1]), Read(commands.IntegerInputs[0]), Read(data.IntegerInputs[0])));

        Execute(RFIDReader.Commands.Read, 128);
        Assert.Equal((int)RFIDReader.StatusValues.ErrorInvalidIndex, Read(commands.IntegerInputs[0]));
    }

    // A box on a slider joined to the world, along the given axis of its own, from 0 to the limit.
    static GameObject Slide(GameObject parent, string name, Vector3 at, Vector3 axis, float limit)
    {
        GameObject go = Go(name, parent, at);
        Body(go, false, 0.1f);
        Add<BtSliderConstraint>(go, s => { s.axis = axis; s.upperLinLimit = limit; });
        return go;
    }

    [Fact]
    public void APushersPushBitReachesItsFrontLimitAndAResetBringsItBack()
    {
        TestScene.Load();
        var pusher = New<Pusher, PusherMonostable>();
        Add<AudioSource>(pusher.gameObject);
        Transform board = pusher.pushBoard = Slide(pusher.gameObject, "Board", Vector3.zero, Vector3.forward, 0.84f).transform;
        Start(pusher);
        Run();
        Vector3 home = board.position;

        Set(pusher, 0, true);
        Assert.True(EngineLoop.RunUntil(() => Bit(pusher, 1), 120));
        Near(home + Vector3.forward * 0.84f, board.position, 0.02f);
        Assert.False(Bit(pusher, 2));

        TestScene.Get<Scene>().Reset();
        EngineLoop.Frame();
        Near(home, board.position, 0.02f);
        Assert.Equal((false, true), (Bit(pusher, 1), Bit(pusher, 2)));
    }

    [Fact]
    public void AStopBladeRisesToItsLimitWhileItsBitIsOnAndDropsAfter()
    {
        TestScene.Load();
        var stopper = New<StopBlade, StopperDefault>();
        Add<AudioSource>(stopper.gameObject);
        Transform blade = stopper.stopper = Slide(stopper.gameObject, "Blade", Vector3.zero, Vector3.up, 0.05f).transform;
        stopper.stopperRB = blade.GetComponent<BtRigidBody>();
        stopper.slider = blade.GetComponent<BtSliderConstraint>();
        Start(stopper);
        Run();
        Vector3 low = blade.position;

        Set(stopper, 0, true);
        Frames(60);
        Near(low + Vector3.up * 0.05f, blade.position, 0.001f);
        Set(stopper, 0, false);
        Frames(60);
        Near(low, blade.position, 0.001f);
    }

    [Fact]
    public void APositioningBarRaisedLeavesItsLimitAndReachesItAtTheTop()
    {
        TestScene.Load();
        var bar = New<PositioningBar, PositioningBarBistable>();
        Add<AudioSource>(bar.gameObject);
        Transform structure = bar.structure = bar.cylinderCase = Slide(bar.gameObject, "Structure", Vector3.zero, Vector3.up, 0.3f).transform;
        Transform clamp = bar.clamp = Slide(bar.gameObject, "Clamp", Vector3.forward * 0.5f, Vector3.forward, 0.2f).transform;
        Start(bar);
        Run();
        Vector3 low = structure.position, back = clamp.position;

        Set(bar, 0, true);
        Set(bar, 1, true);
        Frames(6);
        Assert.False(Bit(bar, 0));
        Assert.True(EngineLoop.RunUntil(() => Bit(bar, 0), 60));
        Frames(10);
        Near(low + Vector3.up * 0.3f, structure.position, 0.001f);
        Near(back + Vector3.forward * 0.2f, clamp.position, 0.001f);
    }

    [Fact]
    public void APivotArmTurnsToItsLimitWithItsBeltRunningAndAResetTurnsItBack()
    {
        TestScene.Load();
        var sorter = New<PivotArmSorter, PivotArmSorterLeft>();
        sorter.beltRenderer = Add<MeshRenderer>(sorter.gameObject);
        sorter.armAudio = Add<AudioSource>(sorter.gameObject);
        sorter.beltAudio = Add<AudioSource>(Go("BeltAudio", sorter.gameObject));
        GameObject arm = Go("Arm", sorter.gameObject);
        sorter.arm = arm.transform;
        sorter.armRB = Body(arm, false, 0.2f);
        sorter.armHinge = Add<BtHingeConstraint>(arm, h => h.useServo = true);
        var rolls = new BtRigidBody[6];
        for (int i = 0; i < rolls.Length; i++)
        {
            GameObject roll = Go("KRB" + (i + 1), arm, new Vector3(0f, 0f, 0.2f * i));
            Add<BtCylinderShape>(roll, c => c.radius = 0.04f);
            rolls[i] = Body(roll, true);
        }
        (sorter.KRB1, sorter.KRB2, sorter.KRB3, sorter.KRB4, sorter.KRB5, sorter.KRB6) = (rolls[0], rolls[1], rolls[2], rolls[3], rolls[4], rolls[5]);
        Start(sorter);
        Run();
        Quaternion pose = arm.transform.rotation;

        Set(sorter, 0, true);
        Set(sorter, 1, true);
        Frames(90);
        Assert.Equal(45f, sorter.armHinge.Constraint.HingeAngle * Mathf.Rad2Deg, 1);
        Near(arm.transform.up * 2f, Velocity(sorter.KRB2));

        TestScene.Get<Scene>().Reset();
        Assert.Equal(0f, Quaternion.Angle(pose, arm.transform.rotation), 1);
        Assert.Equal(0f, sorter.armHinge.Constraint.HingeAngle, 2);
    }

    [Fact]
    public void APopUpWheelSorterLiftsAndSwivelsItsWheelsAndLowersThemAfter()
    {
        TestScene.Load();
        var sorter = New<PopUpWheelSorter, PopUpWheelSorterDoubleBinary>();
        sorter.numberOfWheels = 2;
        sorter.wheelsAudio = Add<AudioSource>(sorter.gameObject);
        sorter.rollersLiftAudio = Add<AudioSource>(Go("LiftAudio", sorter.gameObject));
        sorter.rollersRotateAudio = Add<AudioSource>(Go("RotateAudio", sorter.gameObject));
        Transform axis = sorter.rollersTransform = Go("Axis", sorter.gameObject).transform;
        for (int i = 0; i < 2; i++)
        {
            GameObject wheel = Go("Wheel", Go("Roller" + i, axis.gameObject, new Vector3(0.2f * i, 0f, 0f)));
            Add<BtCapsuleShape>(wheel, c => c.radius = 0.03f);
            Body(wheel, true);
        }
        Start(sorter);
        Run();
        Vector3 low = axis.position;
        Transform roller = axis.GetChild(1);

        Set(sorter, 0, true);
        Set(sorter, 2, true);
        Frames(60);
        Near(low + Vector3.up * 0.01f, axis.position, 0.0001f);
        Near(Quaternion.AngleAxis(-45f, Vector3.up) * Vector3.forward, roller.forward);
        Assert.True(roller.GetComponentInChildren<BtRigidBody>().IsKinematic);

        Set(sorter, 0, false);
        Set(sorter, 2, false);
        Frames(60);
        Near(low, axis.position, 0.0001f);
        Near(Vector3.forward, roller.forward);
    }

    [Fact]
    public void ATurntableTurnsTo90AndBackWithItsLimitSwitchesAndRunsItsRolls()
    {
        TestScene.Load();
        var table = New<Turntable, TurntableMonostable>();
        table.rotorAudio = Add<AudioSource>(table.gameObject);
        table.rollsAudio = Add<AudioSource>(Go("RollsAudio", table.gameObject));
        GameObject rotor = Go("Rotor", table.gameObject);
        table.rotor = rotor.transform;
        Add<MeshRenderer>(rotor);
        Body(rotor, true, 0.2f);
        table.middleRolls = Rolls(rotor, 0.03f).transform;
        table.rollsRB = Body(table.middleRolls.gameObject, true);
        table.frontSensorOrigin = Go("Front", rotor, Vector3.forward * 0.5f).transform;
        table.backSensorOrigin = Go("Back", rotor, Vector3.back * 0.5f).transform;
        table.frontSensorOrigin.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.forward);
        table.backSensorOrigin.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.back);
        Start(table);
        Box(new Vector3(0f, 0f, 0.56f));
        Run();

        Set(table, 0, true);
        Frames(2);
        // Roll, reverse and turn are groups 0 to 2; limit 0, limit 90, front and back limits are 3 to 6.
        Assert.Equal((true, false, true, false), (Bit(table, 3), Bit(table, 4), Bit(table, 5), Bit(table, 6)));
        Near(Vector3.forward * 0.3f, Velocity(table.rollsRB));

        Set(table, 2, true);
        Assert.True(EngineLoop.RunUntil(() => Bit(table, 4), 300));
        Assert.Equal((false, false), (Bit(table, 3), Bit(table, 5)));
        Assert.Equal(270f, rotor.transform.eulerAngles.y, 1);

        Set(table, 2, false);
        Assert.True(EngineLoop.RunUntil(() => Bit(table, 3), 300));
        Assert.False(Bit(table, 4));
    }
}
