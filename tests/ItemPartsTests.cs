using System.Linq;
using FactoryIO.Scripting;
using UnityEngine;
using Xunit;
using static PartBench;
using RunState = MachiningCenter.RunState;

public class ItemPartsTests
{
    [Fact]
    public void AnEmitterWithEmitSetCreatesTheItemItsCodeChoosesOnItsInterval()
    {
        Scene();
        Scene scene = TestScene.Get<Scene>();
        GameObject small = Item<Transportables>("BoxS", "$BoxS"), medium = Item<Transportables>("BoxM", "$BoxM");
        Emitter emitter = Part<Emitter>(e =>
        {
            (e.possibleItems, e.emitOrigin) = (Items(small, medium), e.transform);
            Area(e);
        }, typeof(EmitterController));
        emitter.MaxTimeToEmit = 1f;
        Run();

        Point<IntOutput>(emitter, "Part").Value = 2;
        Seconds(0.5f);
        Assert.Equal(0, scene.CurrentItemCount);
        Point<BitOutput>(emitter, "Emit").Value = true;
        Seconds(0.1f);
        MaterializedItem first = Object.FindObjectsOfType<MaterializedItem>().Single();
        Assert.Equal(("BoxM(Clone)", true), (first.name, first.Materializing));
        Seconds(0.8f);
        Assert.Equal(1, scene.CurrentItemCount);
        Seconds(0.8f);

        Assert.Equal(2, scene.CurrentItemCount);
        Assert.False(first.Materializing);
        Assert.All(Object.FindObjectsOfType<MaterializedItem>(), item => Assert.Equal("BoxM(Clone)", item.name));
    }

    [Fact]
    public void ARemoverDissolvesTheItemsInItsArea()
    {
        Scene();
        GameObject small = Item<Transportables>("BoxS", "$BoxS");
        Part<Remover>(r =>
        {
            r.possibleItems = Items(small);
            Area(r);
        }, typeof(RemoverDefault));
        GameObject box = Object.Instantiate(small);
        Run();

        Seconds(0.1f);
        Assert.True(box.GetComponent<MaterializedItem>().DesMaterializing);
        Seconds(1.2f);
        Assert.False(box.activeSelf);
    }

    [Fact]
    public void ALidThatFallsOnABaseFitsOnIt()
    {
        Scene();
        ProductBase productBase = Part<ProductBase>(b =>
        {
            Add<VoxelObject>(b);
            Node(Body(b, "Base", Vector3.zero, new Vector3(0.2f, 0.05f, 0.2f), 0f, ShapeMaterial.plasticProductBase), "TopEnd", Vector3.up * 0.05f);
        });
        BtRigidBody lidBody = null;
        ProductLid lid = Part<ProductLid>(l =>
        {
            Add<VoxelObject>(l);
            lidBody = Body(l, "Lid", Vector3.up * 0.15f, new Vector3(0.2f, 0.05f, 0.2f));
            Add<BtBoxShape>(Node(lidBody, "Knob", Vector3.up * 0.06f)).extents = Vector3.one * 0.01f;
            (l.bottomPoint, l.bottomCollider) = (Node(lidBody, "Bottom", Vector3.down * 0.05f), Node(lidBody, "BottomCollider"));
            l.bottomShape = Add<BtBoxShape>(l.bottomCollider);
            l.bottomCollider.gameObject.SetActive(false);
        });
        Run();
        lid.VoxelObject.SwitchToRun();

        Seconds(0.5f);

        Assert.Same(lidBody.transform, productBase.transform.parent);
        Assert.Same(productBase.VoxelObject, lid.VoxelObject.ChildVoxelObject);
        Assert.True(lid.bottomCollider.gameObject.activeSelf);
        Assert.Equal(ShapeMaterial.plasticProductBase, lid.bottomShape.material);
    }

    /// <summary>Raw material of the given kind on the entry bay; the arm's bodies stand still, so its claw is over it.</summary>
    static MachiningCenter MachiningCenter(ShapeMaterial onBay)
    {
        Vector3 emergency = InView();
        Object.Instantiate(Item<RawMaterial>("Raw", "$Raw", onBay, ShapeColor.blue)).transform.position = new Vector3(0f, 0.1f, 2f);
        return Part<MachiningCenter>(m =>
        {
            MachiningCenterRobot robot = m.GetComponent<MachiningCenterRobot>();
            MachiningCenterSwitchBoard board = m.GetComponent<MachiningCenterSwitchBoard>();
            Add<MachingCenterCNC>(m);
            robot.mainTransform = robot.hidraulicAxisPivot = Node(m, "Arm");
            (robot.armHandle, robot.hidraulicPivot) = (Node(m, "Handle", Vector3.up), Node(m, "Pivot", Vector3.right));
            robot.animationController = Add<Animation>(robot.mainTransform);
            Add<RoboticArmAnimationEvents>(robot.mainTransform);
            (robot.loadingClip, robot.unloadingClip) = (Clip("Loading", 16f), Clip("Unloading", 14f));
            robot.dynamicControl = Add<DAFControl>(m);
            robot.hipsRB = robot.scopeHeadRB = robot.toolMotorRB = robot.gripperRB = Body(m, "Gripper", Vector3.up * 3f, Vector3.one * 0.05f, 0f);
            robot.detectionPoint = Node(m, "Claw", new Vector3(0f, 0.21f, 2f));
            robot.detectableMaterials = new[] { ShapeMaterial.plasticRawMaterial };
            board.startButton = board.stopButton = board.resetButton = Button(m, "Start", Vector3.right * 3f);
            board.emergencyButton = Button(m, "Emergency", emergency);
            m.visionSensorRayOrigin = Node(m, "Vision", new Vector3(0f, 0.5f, 2f));
            m.blueLid = Item<ProductLid>("BlueLid", "$Lid");
            Slider(m, "CNC_Door", new Vector3(0f, 2f, -2f), Vector3.up, 0f, 1f, null, false);
            (m.animationSpeed, m.doorSpeed, m.lidsTime) = (8f, 0.1f, 1f);
        }, typeof(MachiningCenterDefault));
    }

    static AnimationClip Clip(string name, float length)
    {
        var clip = new AnimationClip { name = name };
        clip.SetCurve("", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(length, 0f)));
        return clip;
    }

    static Transform Button(Component part, string name, Vector3 position)
    {
        Transform button = Node(Body(part, name + "Body", position, Vector3.one * 0.05f, 0f), name);
        Add<MeshRenderer>(button);
        return button;
    }

    [Fact]
    public void AMachiningCenterStartedMakesALidBehindItsClosedDoor()
    {
        Scene();
        MachiningCenter mc = MachiningCenter(ShapeMaterial.plasticRawMaterial);
        Transform door = mc.transform.Find("CNC_Door");
        Run();

        Point<BitOutput>(mc, "ProduceLids").Value = true;
        Point<BitOutput>(mc, "Start").Value = true;
        Seconds(0.2f);
        Point<BitOutput>(mc, "Start").Value = false;
        Assert.True(Point<BitInput>(mc, "IsBusy").Value);
        Assert.True(Until(() => !Point<BitInput>(mc, "Door").Value));
        Seconds(0.5f);
        Assert.InRange(Point<IntInput>(mc, "Progress").Value, 30, 70);
        Assert.True(Until(() => mc.CurrentRunState >= RunState.PickPart));
        Assert.True(door.position.y < 2.05f && Point<BitInput>(mc, "Door").Value);
        Assert.True(Until(() => mc.CurrentRunState == RunState.WaitingForRaw));

        Assert.False(Point<BitInput>(mc, "IsBusy").Value);
        Assert.False(GameObject.Find("Raw(Clone)"));
        Assert.Single(Object.FindObjectsOfType<ProductLid>());
    }

    [Fact]
    public void AMachiningCenterReportsAWrongItemAndStaysStoppedByItsEmergencyButtonUntilReset()
    {
        Scene();
        MachiningCenter mc = MachiningCenter(ShapeMaterial.metalProductBase);
        MachiningCenterSwitchBoard board = mc.GetComponent<MachiningCenterSwitchBoard>();
        Run();

        Point<BitOutput>(mc, "Start").Value = true;
        Seconds(0.1f);
        Assert.True(Point<BitInput>(mc, "HasError").Value);
        Click(board.emergencyButton.position);
        Assert.Equal(global::MachiningCenter.CommandState.Emergency, mc.CurrentCommandState);

        TestScene.Get<ContextMediator>().SetEditContext();
        Point<BitOutput>(mc, "Start").Value = false;
        Run();
        Seconds(0.1f);
        Assert.Equal(global::MachiningCenter.CommandState.Stop, mc.CurrentCommandState);
        Assert.False(board.EmergencyIsPressed);
    }
}
