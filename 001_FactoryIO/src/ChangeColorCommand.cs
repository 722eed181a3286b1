/*
 * Recolors a set of components as one undoable step. It keeps their voxel-object keys rather than
 * references and looks each one up again on every call. Execute saves each old color index before
 * writing the new one, so Undo depends on Execute having run.
 */
using System;
using UnityEngine;

/// <summary>
/// Command para alterar a cor de um conjunto de ComponentIOs.
/// </summary>
public class ChangeColorCommand : Command
{
    private Guid[] _keys;
    private int[] _oldColorsIndex;
    private int _newColorIndex;

    public ChangeColorCommand(EditContext receiver, ComponentIO[] components, int colorIndex) : base(receiver)
    {
        _keys = new Guid[components.Length];

        for (int i = 0; i < components.Length; i++)
        {
            _keys[i] = components[i].VoxelObject.Key;
        }
        
        _newColorIndex = colorIndex;
    }

    public override void Initialize()
    {
        // Starts cancelled and is cleared only when some component differs from the new color, so
        // an empty array or a selection that already matches is dropped.
        ToCancel = true;
        foreach (var key in _keys)
        {
            ComponentIO component = _receiver.GetVoxelObjectFromKey(key).ComponentIO;

            // A single component without a color choice cancels the whole command, even if an
            // earlier one already cleared ToCancel.
            if(component.ColorChoice == null)
            {
                ToCancel = true;
                return;
            }

            if(component.ColorChoice.ChoiceIndex != _newColorIndex)
            {
                ToCancel = false;
            }
        }
    }

    public override void Execute()
    {
        _oldColorsIndex = new int[_keys.Length];

        for (int i = 0; i < _keys.Length; i++)
        {
            ComponentIO component = _receiver.GetVoxelObjectFromKey(_keys[i]).ComponentIO;
            // The saved indices line up with _keys position by position, which Undo relies on.
            _oldColorsIndex[i] = component.ColorChoice.ChoiceIndex;
            component.ColorChoice.ChoiceIndex = _newColorIndex;
        }

        IsDone = true;
    }

    public override void Undo()
    {
        for (int i = 0; i < _keys.Length; i++)
        {
            _receiver.GetVoxelObjectFromKey(_keys[i]).ComponentIO.ColorChoice.ChoiceIndex = _oldColorsIndex[i];
        }
    }

    public override void Redo()
    {
        for (int i = 0; i < _keys.Length; i++)
        {
            _receiver.GetVoxelObjectFromKey(_keys[i]).ComponentIO.ColorChoice.ChoiceIndex = _newColorIndex;
        }
    }
}
