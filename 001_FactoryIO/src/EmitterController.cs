/*
 * Links an Emitter to I/O values: one bit output drives Emit, and two integer outputs select part
 * and base codes. Each frame the bit is copied to the emitter. In run mode a changed code is
 * passed to the item choices, and the emitter's used-item lists are rebuilt. When switching to
 * run, the stored codes are set one off so the next Update applies both again.
 */
using UnityEngine;

public class EmitterController : OperatingMode
{
    private Emitter _emitter;

    private int pre_PartCode = 0;
    private int pre_BaseCode = 0;
    
    #region Unity Methods

    protected override void Awake()
    {
        base.Awake();

        _emitter = component as Emitter;

        mediator.SwitchedToRun += OnSwitchToRun;

        CreateGroupIO("Default", anchor, _emit, _baseToEmit, _partToEmit);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (mediator)
        {
            mediator.SwitchedToRun -= OnSwitchToRun;
        }
    }


    void Update()
    {

        // Copied before the edit-mode check, so the emitter's light follows the input in edit mode
        // as well.
        _emitter.Emit = _emit.Value;

        if (mediator.Current == Contexts.Edit) return;

        if (pre_PartCode != _partToEmit.Value)
        {
            pre_PartCode = _partToEmit.Value;
            _emitter.Choices.UpdateParts(pre_PartCode);
            _emitter.UpdateItemsInUse();
        }
        if (pre_BaseCode != _baseToEmit.Value)
        {
            pre_BaseCode = _baseToEmit.Value;
            _emitter.Choices.UpdateBases(pre_BaseCode);
            _emitter.UpdateItemsInUse();
        }
    }

    void OnSwitchToRun(ContextMediator mediator)
    {
        // Off by one forces a mismatch, e.g. part value 0 stores 1, so Update applies the codes
        // even if they have not changed since the last run.
        pre_PartCode = _partToEmit.Value + 1;
        pre_BaseCode = _baseToEmit.Value + 1;
    }

    #endregion

    #region Variables

    BitOutput _emit = new BitOutput("$C_Emitter_OM_Controller_T_Emit_NAME");
    IntOutput _partToEmit = new IntOutput("$C_Emitter_OM_Controller_T_Part_NAME");
    IntOutput _baseToEmit = new IntOutput("$C_Emitter_OM_Controller_T_Base_NAME");

    #endregion
}
