using System;
using UnityEngine;

/// <summary>
/// Command to change the component operating mode like conveyor direction and etc.
/// </summary>
public class ChangeOperatingModeCommand : Command
{
    private Guid _key;
    private int _operatingModeIndex;
    private ComponentIOProxy _oldProxy;
    private ComponentIOProxy _newProxy;

    public ChangeOperatingModeCommand(EditContext receiver, ComponentIO component, int operatingMode) : base(receiver)
    {
        _key = component.VoxelObject.Key;
        _operatingModeIndex = operatingMode;
    }

    public override void Initialize()
    {
        ComponentIO component = _receiver.GetVoxelObjectFromKey(_key).ComponentIO;
        _oldProxy = new ComponentIOProxy(component);//Salva a proxy antes de alterar o estado.
        ToCancel = component.CurrentOperatingMode  == _operatingModeIndex;
    }

    public override void Execute()
    {
        ComponentIO component = _receiver.GetVoxelObjectFromKey(_key).ComponentIO;
        component.SetOperatingMode(_operatingModeIndex);
        // Saved after the change so Redo restores the full resulting state, not only the mode
        // index.
        _newProxy = new ComponentIOProxy(component);//Salva a proxy novo pós segunda execuxão.

        IsDone = true;
    }

    public override void Undo()
    {
        ComponentIO component = _receiver.GetVoxelObjectFromKey(_key).ComponentIO;
        _oldProxy.LoadProxy(component);
    }

    public override void Redo()
    {
        ComponentIO component = _receiver.GetVoxelObjectFromKey(_key).ComponentIO;
        _newProxy.LoadProxy(component);
    }

    public override string ToString()
    {
        return "[Change OperatingMode]";
    }
}
