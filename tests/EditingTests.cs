using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// Edit commands through EditContext and its CommandHolder, with parts made from a prefab added to the prefab list
/// as the scene would have; keys and mouse through the engine stand-in's input, rays from the main camera.
/// </summary>
public class EditingTests
{
    const string Prefab = "BeltConveyor2M";
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    EditContext _edit;

    /// <summary>
    /// A three-voxel conveyor (pivot voxel in front) with a box body on the pivot voxel, two modes, an encoder, two
    /// colours and a fine-position plate, kept inactive as a prefab.
    /// </summary>
    static GameObject Conveyor()
    {
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var go = new GameObject(Prefab);
        go.transform.SetParent(prefabs.transform, false);
        go.AddComponent<BtBoxShape>().extents = Vector3.one * Voxel.HalfSize;
        BtRigidBody body = go.AddComponent<BtRigidBody>();
        VoxelObject vo = go.AddComponent<VoxelObject>();
        typeof(VoxelObject).GetField("localVoxels", Private).SetValue(vo, new[] { Vector3Int.zero, new Vector3Int(0, 0, 1), new Vector3Int(0, 0, 2) });
        BeltConveyor2M conveyor = go.AddComponent<BeltConveyor2M>();
        conveyor.beltRB = body;
        conveyor.belt = go.AddComponent<BtLinearConveyorBelt>();
        go.AddComponent<Encoder>();
        go.AddComponent<BeltConveyorDefault>();
        go.AddComponent<BeltConveyorAnalogue>();
        var colors = ScriptableObject.CreateInstance<ColorDefinitions>();
        typeof(ColorDefinitions).GetField("_values", Private).SetValue(colors, new[] { new ColorDefinition(), new ColorDefinition() });
        typeof(ColorChoice).GetField("_colors", Private).SetValue(go.AddComponent<ColorChoice>(), colors);
        var plate = new GameObject("Plate");
        plate.transform.SetParent(go.transform, false);
        plate.AddComponent<PositionAdjuster>();
        return go;
    }

    public EditingTests()
    {
        TestScene.Load();
        // The welcome window, shown on the first frame, holds the camera and the edit keys until it closes.
        TestScene.Get<FactoryIO.Scripting.UI>().CloseAllWindows();
        EngineLoop.RunUntil(() => false, 200);
        _edit = TestScene.Get<EditContext>();
        GameObject prefab = Conveyor();
        _edit.prefabsList.Add(prefab);
        _edit.Prefabs.Add(prefab.name, prefab);
    }

    void Run(Command command)
    {
        _edit.CommandHolder.AddCommand(command);
        Settle();
    }

    void Settle() => Assert.True(EngineLoop.RunUntil(() => _edit.CommandHolder.Empty, 60));

    void Ctrl(KeyCode key, bool settle = true)
    {
        EngineInput.PressKey(KeyCode.LeftControl);
        EngineInput.TapKey(key);
        EngineLoop.Frame();
        EngineInput.ReleaseKey(KeyCode.LeftControl);
        if (settle)
            Settle();
    }

    void Tap(KeyCode key)
    {
        EngineInput.TapKey(key);
        EngineLoop.Frame();
        Settle();
    }

    static void MouseAt(Vector3 world) => EngineInput.MousePosition = Camera.main.WorldToScreenPoint(world);

    static Vector3 Center(int x, int z) => Voxel.GetVoxelCenter(new Vector3Int(x, 0, z));

    VoxelObject Place(int x, int z, bool keepSelected = false)
    {
        Run(new PlaceAtPosCommand(_edit, Prefab, Center(x, z), Quaternion.identity));
        VoxelObject vo = _edit.SelectionList.Single();
        if (!keepSelected)
            Run(new ClearSelectionCommand(_edit));
        return vo;
    }

    void Select(params VoxelObject[] vos) => Run(new RectSelectCommand(_edit, vos));

    static BitOutput Roll(VoxelObject vo) => vo.ComponentIO.OperatingModes[0].GroupsIO[0].BinaryOutputs[0];

    [Fact]
    public void PlacedPartsOccupyTheGridWhichRefusesAPartOnAnotherOrOutsideTheWorld()
    {
        VoxelObject first = Place(270, 140);
        Assert.True(first.IsRegistered);
        Assert.True(first.Voxels.All(v => _edit.World.IsOccupied(v)));
        Assert.Equal(new Vector3Int(270, 0, 142), first.Voxels[2]);

        VoxelObject second = Place(270, 141);
        Assert.False(second.RegistrationAllowed);
        Assert.False(second.IsRegistered);
        Assert.Equal(new[] { second }, _edit.UnregisteredList);

        _edit.CommandHolder.Undo();
        _edit.CommandHolder.Undo();
        EngineLoop.Frame();
        Assert.False(second);
        Assert.Equal(new[] { first }, _edit.VoxelObjects);
        _edit.CommandHolder.Redo();
        Assert.Equal(second.Key, _edit.SelectionList.Single().Key);

        VoxelObject outside = Place(-2, 140, keepSelected: true);
        Assert.Equal(new Vector3Int(-2, 0, 0), outside.OutOfWorld);
        Assert.False(outside.RegistrationAllowed);

        // The palette drops a part under the mouse, brought back inside the world when the mouse points past its edge.
        MouseAt(Center(270, 300));
        TestScene.Get<FactoryIO.Scripting.UI>().AddEditPlaceCommand(Prefab);
        Settle();
        VoxelObject dropped = _edit.SelectionList.Single();
        Assert.Equal(Vector3Int.zero, dropped.OutOfWorld);
        Assert.Equal((0, 282), (dropped.Pivot.y, dropped.Pivot.z));
        _edit.CommandHolder.Undo();
        EngineLoop.Frame();
        Assert.False(dropped);
    }

    [Fact]
    public void ADraggedPartStopsAgainstAnotherAndTheDragIsUndone()
    {
        VoxelObject standing = Place(270, 140);
        VoxelObject moved = Place(278, 140);

        // A click on a part selects it and starts a drag that follows the mouse while the button is held.
        MouseAt(moved.transform.position);
        EngineInput.PressMouseButton(0);
        _edit.CommandHolder.AddCommand(new SingleSelectCommand(_edit, moved, true));
        EngineLoop.Frame();
        EngineLoop.Frame();
        for (int x = 277; x >= 270; x--)
        {
            MouseAt(Center(x, 140));
            EngineLoop.Frame();
        }
        EngineInput.ReleaseMouseButton(0);
        Settle();

        Assert.Equal(new Vector3Int(271, 0, 140), moved.Pivot);

        // The context menu's vertical move follows the mouse up the plane facing the camera until a click.
        MouseAt(Center(271, 140));
        _edit.CommandHolder.AddCommand(new VerticalTranslateContextMenuCommand(_edit, false));
        EngineLoop.Frame();
        MouseAt(Center(271, 140) + Vector3.up * 0.5f);
        EngineLoop.Frame();
        EngineInput.Click(0);
        Settle();
        Assert.Equal(new Vector3Int(271, 4, 140), moved.Pivot);
        Run(new ClearSelectionCommand(_edit));
        Assert.True(moved.IsRegistered && standing.IsRegistered);

        _edit.CommandHolder.Undo();
        _edit.CommandHolder.Undo();
        Assert.Equal(new Vector3Int(271, 0, 140), moved.Pivot);
        _edit.CommandHolder.Undo();
        Assert.Equal(new Vector3Int(278, 0, 140), moved.Pivot);
        _edit.CommandHolder.Redo();
        Assert.Equal(new Vector3Int(271, 0, 140), moved.Pivot);
    }

    [Fact]
    public void RotatingTurnsThePartsVoxelsAndPoseAndUndoTurnsThemBack()
    {
        VoxelObject part = Place(270, 140);
        Vector3Int[] voxels = part.Voxels.ToArray();
        Select(part);

        Tap(KeyCode.Y);
        EngineLoop.RunUntil(() => false, 300);
        Assert.Equal(new Vector3Int(-1, 0, 0), part.Forward);
        Assert.Equal(new Vector3Int(268, 0, 140), part.Voxels[2]);
        Assert.True(Vector3.Distance(Vector3.left, part.transform.forward) < 1e-3f);

        Ctrl(KeyCode.Z);
        EngineLoop.RunUntil(() => false, 300);
        Assert.Equal(new Vector3Int(0, 0, 1), part.Forward);
        Assert.Equal(voxels, part.Voxels);
        Assert.True(Vector3.Distance(Vector3.forward, part.transform.forward) < 1e-3f);
    }

    [Fact]
    public void FineRotationAndPositionAndTheirResetsAreUndone()
    {
        VoxelObject part = Place(270, 140);
        Select(part);

        Run(new FineRotateCommand(_edit, 1.5f));
        Run(new ResetFineRotationCommand(_edit));
        Assert.Equal(0f, part.FineRotation);
        _edit.CommandHolder.Undo();
        Assert.Equal(1.5f, part.FineRotation, 3);
        Assert.Equal(1.5f, Vector3.SignedAngle(Vector3.forward, part.transform.forward, Vector3.up), 2);

        // A press on the fine-position handle drags the plate along the part's forward axis, in steps of 0.025.
        PositionAdjuster plate = part.PositionAdjuster;
        MouseAt(plate.Position);
        EngineInput.PressMouseButton(0);
        EngineLoop.Frame();
        EngineLoop.Frame();
        MouseAt(plate.OriginalPosition + plate.Direction * 0.06f);
        EngineLoop.Frame();
        EngineInput.ReleaseMouseButton(0);
        Settle();
        Assert.Equal(0.05f, part.FinePosition, 4);

        Run(new ResetFinePositionCommand(_edit));
        Assert.Equal(0f, part.FinePosition);
        _edit.CommandHolder.Undo();
        Assert.Equal(0.05f, part.FinePosition, 4);
        _edit.CommandHolder.Undo();
        Assert.Equal(0f, part.FinePosition);
        _edit.CommandHolder.Undo();
        Assert.Equal(0f, part.FineRotation, 3);
    }

    [Fact]
    public void SelectingByClickRectangleAndAllIsUndone()
    {
        VoxelObject a = Place(266, 140), b = Place(270, 140), c = Place(274, 140);

        // A right click selects at once; the command then only records the step.
        _edit.CommandHolder.AddCommand(new InstantaneousSelectCommand(_edit, a, false));
        Assert.Equal(new[] { a }, _edit.SelectionList);
        EngineLoop.Frame();
        Assert.True(_edit.CommandHolder.Empty);
        Assert.True(a.transform.parent == _edit.TransformTool && !a.IsRegistered);

        EngineInput.PressKey(KeyCode.LeftControl);
        MouseAt(c.transform.position);
        Run(new MultiSelectCommand(_edit));
        EngineInput.ReleaseKey(KeyCode.LeftControl);
        Assert.Equal(new[] { a, c }, _edit.SelectionList);
        Select(b, c);
        Ctrl(KeyCode.A);
        Assert.Equal(new[] { a, b, c }, _edit.SelectionList);

        Ctrl(KeyCode.Z);
        Assert.Equal(new[] { b, c }, _edit.SelectionList);
        Ctrl(KeyCode.Z);
        Assert.Equal(new[] { a, c }, _edit.SelectionList);
        Ctrl(KeyCode.Z);
        Assert.Equal(new[] { a }, _edit.SelectionList);
        Ctrl(KeyCode.Z);
        Assert.Empty(_edit.SelectionList);
        Assert.True(a.IsRegistered);

        Ctrl(KeyCode.Y);
        Run(new ClearSelectionCommand(_edit));
        Assert.Empty(_edit.SelectionList);
        _edit.CommandHolder.Undo();
        Assert.Equal(new[] { a }, _edit.SelectionList);
    }

    [Fact]
    public void AGroupIsSelectedWholeAndUngroupingIsUndone()
    {
        VoxelObject a = Place(266, 140), b = Place(270, 140), c = Place(274, 140);
        Select(a, b);
        Ctrl(KeyCode.G);
        Assert.NotEqual(Guid.Empty, a.GroupKey);
        Assert.Equal(a.GroupKey, b.GroupKey);
        Assert.Equal(Guid.Empty, c.GroupKey);

        Run(new ClearSelectionCommand(_edit));
        Run(new SingleSelectCommand(_edit, b, false));
        Assert.Equal(new[] { a, b }, _edit.SelectionList);

        Guid group = a.GroupKey;
        Ctrl(KeyCode.G);
        Assert.Equal(Guid.Empty, a.GroupKey);
        Assert.Equal(Guid.Empty, b.GroupKey);
        Ctrl(KeyCode.Z);
        Assert.Equal(group, b.GroupKey);
        Ctrl(KeyCode.Y);
        Assert.Equal(Guid.Empty, b.GroupKey);
    }

    [Fact]
    public void CopyPasteAndDuplicateMakePartsWithNewKeysAndGroups()
    {
        VoxelObject a = Place(266, 140), b = Place(270, 140), c = Place(274, 140);
        Select(a, b);
        Ctrl(KeyCode.G);
        Select(a, b, c);

        Ctrl(KeyCode.C);
        MouseAt(Center(270, 120));
        Ctrl(KeyCode.V, settle: false);
        EngineLoop.Frame();
        // The pasted parts follow the mouse until the next click.
        Assert.False(_edit.CommandHolder.Empty);
        EngineInput.Click(0);
        Settle();
        VoxelObject[] pasted = _edit.SelectionList.ToArray();
        Assert.Equal(6, _edit.VoxelObjects.Count);
        Assert.Empty(pasted.Select(p => p.Key).Intersect(new[] { a.Key, b.Key, c.Key }));
        Assert.NotEqual(Guid.Empty, pasted[0].GroupKey);
        Assert.NotEqual(a.GroupKey, pasted[0].GroupKey);
        Assert.Equal(pasted[0].GroupKey, pasted[1].GroupKey);
        Assert.Equal(Guid.Empty, pasted[2].GroupKey);
        Assert.Equal(120, _edit.SelectionList.Center.z);
        Assert.NotEqual(Roll(a).Key, Roll(pasted[0]).Key);

        // One undo takes back the move and the paste together.
        Ctrl(KeyCode.Z);
        EngineLoop.Frame();
        Assert.Equal(3, _edit.VoxelObjects.Count);
        Assert.Equal(new[] { a, b, c }, _edit.SelectionList);

        // A click held on the floor ends the selection tool's last click (the paste's one-frame tap above
        // left it pending); then Alt and a click duplicate the selection, dropped where the button is let go.
        MouseAt(Center(274, 110));
        EngineInput.PressMouseButton(0);
        EngineLoop.Frame();
        EngineLoop.Frame();
        EngineInput.ReleaseMouseButton(0);
        EngineLoop.Frame();
        Settle();
        Select(c);
        MouseAt(Center(274, 130));
        EngineInput.PressKey(KeyCode.LeftAlt);
        EngineInput.Click(0);
        EngineLoop.Frame();
        EngineInput.ReleaseKey(KeyCode.LeftAlt);
        Settle();
        VoxelObject copy = _edit.SelectionList.Single();
        Assert.NotEqual(c.Key, copy.Key);
        Assert.Equal(new Vector3Int(274, 0, 130), copy.Pivot);
        Assert.Equal(4, _edit.VoxelObjects.Count);
        _edit.CommandHolder.Undo();
        Assert.Equal(new[] { c }, _edit.SelectionList);
        Assert.Equal(3, _edit.VoxelObjects.Count);
    }

    [Fact]
    public void ADeletedPartComesBackWithItsPointsOnUndo()
    {
        VoxelObject part = Place(270, 140);
        BitOutput roll = Roll(part);
        roll.Name = "Infeed";
        roll.Address = 12;
        Guid key = part.Key, pointKey = roll.Key;

        Select(part);
        Tap(KeyCode.Delete);
        EngineLoop.Frame();
        Assert.False(part);
        Assert.Empty(_edit.VoxelObjects);
        Assert.False(_edit.World.IsOccupied(new Vector3Int(270, 0, 140)));

        Ctrl(KeyCode.Z);
        VoxelObject back = _edit.VoxelObjectsDic[key];
        Assert.Equal(new[] { back }, _edit.SelectionList);
        Assert.Equal(new Vector3Int(270, 0, 140), back.Pivot);
        Assert.Equal(("Infeed", 12, pointKey), (Roll(back).Name, Roll(back).Address, Roll(back).Key));

        Ctrl(KeyCode.Y);
        EngineLoop.Frame();
        Assert.Empty(_edit.VoxelObjects);
    }

    [Fact]
    public void ColourModeEncoderAndPointChangesAreUndoneInTurn()
    {
        VoxelObject part = Place(270, 140);
        ComponentIO conveyor = part.ComponentIO;
        var ui = TestScene.Get<FactoryIO.Scripting.UI>();

        ui.AddChangeColorCommand(new[] { conveyor }, 1);
        Settle();
        ui.AddChangePointIOCommand(Roll(part), new PointIOProxy(Roll(part)) { Name = "Infeed", Address = 12 });
        Settle();
        Assert.Equal(("Infeed", 12), (Roll(part).Name, Roll(part).Address));
        ui.AddChangeOperatingModeCommand(conveyor, 1);
        Settle();
        ui.AddUseEncoderCommand(conveyor, true);
        Settle();
        Assert.Equal((1, 1, true), (conveyor.ColorChoice.ChoiceIndex, conveyor.CurrentOperatingMode, conveyor.OperatingModes[1].Encoder.IsEnabled));

        _edit.CommandHolder.Undo();
        Assert.False(conveyor.OperatingModes[1].Encoder.IsEnabled);
        _edit.CommandHolder.Undo();
        Assert.Equal(0, conveyor.CurrentOperatingMode);
        Assert.True(conveyor.OperatingModes[0].enabled && !conveyor.OperatingModes[1].enabled);
        Assert.Equal("Infeed", Roll(part).Name);
        _edit.CommandHolder.Undo();
        Assert.NotEqual("Infeed", Roll(part).Name);
        _edit.CommandHolder.Undo();
        Assert.Equal(0, conveyor.ColorChoice.ChoiceIndex);

        _edit.CommandHolder.Redo();
        _edit.CommandHolder.Redo();
        Assert.Equal((1, "Infeed"), (conveyor.ColorChoice.ChoiceIndex, Roll(part).Name));
        _edit.CommandHolder.Redo();
        Assert.Equal(1, conveyor.CurrentOperatingMode);
    }

    static string Write(EditContext edit)
    {
        var text = new StringWriter();
        using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            writer.WriteStartElement("Scene");
            edit.Serialize(writer);
            writer.WriteEndElement();
        }
        return text.ToString();
    }

    [Fact]
    public void ASceneWithPartsComesBackFromItsXml()
    {
        VoxelObject a = Place(266, 140), b = Place(270, 140);
        Select(a);
        Run(new RotateCommand(_edit, Rotation.CounterClockWiseY));
        Run(new FineRotateCommand(_edit, 1.5f));
        _edit.CommandHolder.AddCommand(new ChangeOperatingModeCommand(_edit, a.ComponentIO, 1));
        _edit.CommandHolder.AddCommand(new ChangeColorCommand(_edit, new[] { b.ComponentIO }, 1));
        Select(a, b);
        Ctrl(KeyCode.G);
        Run(new ClearSelectionCommand(_edit));
        Roll(b).Name = "Outfeed";
        EngineLoop.RunUntil(() => false, 300);
        string xml = Write(_edit);

        _edit.New();
        EngineLoop.Frame();
        Assert.Empty(_edit.VoxelObjects);
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        Assert.True(_edit.Deserialize(doc.DocumentElement, new Version(2, 5, 6)));

        VoxelObject a2 = _edit.VoxelObjectsDic[a.Key], b2 = _edit.VoxelObjectsDic[b.Key];
        Assert.Equal((new Vector3Int(-1, 0, 0), 1, a.GroupKey), (a2.Forward, a2.ComponentIO.CurrentOperatingMode, a2.GroupKey));
        Assert.Equal(1.5f, a2.FineRotation, 3);
        Assert.Equal((1, "Outfeed", a.GroupKey), (b2.ComponentIO.ColorChoice.ChoiceIndex, Roll(b2).Name, b2.GroupKey));
        Assert.True(a2.IsRegistered && b2.IsRegistered);
        EngineLoop.Frame();
        Assert.Equal(xml, Write(_edit));
    }
}
