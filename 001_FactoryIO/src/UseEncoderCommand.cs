/*
 * Turns the encoder of a component's current operating mode on or off. Only the object's Key is
 * stored, and each call looks the component up again through GetVoxelObjectFromKey.
 */
using System;

public class UseEncoderCommand : Command
{
    private Guid _key;
    private bool _useEncoder;

    public UseEncoderCommand(EditContext receiver, ComponentIO component, bool useEncoder) : base(receiver)
    {
        _key = component.VoxelObject.Key;
        _useEncoder = useEncoder;
    }

    public override void Initialize()
    {
        ComponentIO component = _receiver.GetVoxelObjectFromKey(_key).ComponentIO;
        Encoder encoder = component.OperatingModes[component.CurrentOperatingMode].Encoder;
        // Cancels when the mode has no encoder or the encoder already has the requested state,
        // which lets Undo simply write the opposite value.
        ToCancel = encoder == null || encoder.IsEnabled == _useEncoder;
    }

    public override void Execute()
    {
        Redo();
        IsDone = true;
    }

    public override void Undo()
    {
        ComponentIO component = _receiver.GetVoxelObjectFromKey(_key).ComponentIO;
        component.OperatingModes[component.CurrentOperatingMode].Encoder.IsEnabled = !_useEncoder;
    }

    public override void Redo()
    {
        ComponentIO component = _receiver.GetVoxelObjectFromKey(_key).ComponentIO;
        component.OperatingModes[component.CurrentOperatingMode].Encoder.IsEnabled = _useEncoder;
    }

    public override string ToString()
    {
        return "[Change Encoder]";
    }
}
