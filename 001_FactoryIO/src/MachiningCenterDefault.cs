/*
 * Binds a MachiningCenter to controller IO. Every frame, Update copies busy, error, door and
 * progress into the inputs, and in the run context it reads the produce-lids, start, stop and
 * reset bits to issue commands. Awake pairs each signal with a group name and its anchor
 * transform, and Deserialize adjusts data whose version is below 2.0.48.
 */
using FactoryIO;
using UnityEngine;
using System.Xml;
using System.Collections;

public class MachiningCenterDefault : OperatingMode
{
    /// <summary>
    /// The outputs are read in Update to drive the machine.
    /// </summary>
    private BitOutput _makeLids = new BitOutput("$C_MachiningCenter_OM_Default_T_ProduceLids_NAME");
    private BitOutput _start = new BitOutput("$C_MachiningCenter_OM_Default_T_Start_NAME");
    private BitOutput _stop = new BitOutput("$C_MachiningCenter_OM_Default_T_Stop_NAME");
    private BitOutput _reset = new BitOutput("$C_MachiningCenter_OM_Default_T_Reset_NAME");

    /// <summary>
    /// The inputs are written in Update from the machine's state.
    /// </summary>
    private BitInput _isBusy = new BitInput("$C_MachiningCenter_OM_Default_T_IsBusy_NAME");
    private BitInput _hasError = new BitInput("$C_MachiningCenter_OM_Default_T_HasError_NAME");
    private BitInput _door = new BitInput("$C_MachiningCenter_OM_Default_T_Door_NAME");
    private IntInput _progress = new IntInput("$C_MachiningCenter_OM_Default_T_Progress_NAME");

    private MachiningCenter _machiningCenter;

    private MachiningCenterSwitchBoard _switchBoard;

    #region Editor Fields
    public Transform anchorProduceLids;

    public Transform anchorStart;

    public Transform anchorStop;

    public Transform anchorReset;

    public Transform anchorIsBusy;

    public Transform anchorHasError;

    public Transform anchorDoor;

    public Transform anchorProgress;
    #endregion

    #region Unity messages

    protected override void Awake()
    {
        base.Awake();

        _machiningCenter = GetComponent<MachiningCenter>();
        _switchBoard = GetComponent<MachiningCenterSwitchBoard>();

        CreateGroupIO("produceLids", anchorProduceLids, _makeLids);
        CreateGroupIO("start", anchorStart, _start);
        CreateGroupIO("stop", anchorStop, _stop);
        CreateGroupIO("reset", anchorReset, _reset);
        CreateGroupIO("isBusy", anchorIsBusy, _isBusy);
        CreateGroupIO("hasError", anchorHasError, _hasError);
        CreateGroupIO("door", anchorDoor, _door);
        CreateGroupIO("progress", anchorProgress, _progress);
    }

    private void Update()
    {
        _isBusy.Value = _machiningCenter.IsBusy;
        // Any error code other than None raises hasError.
        _hasError.Value = _machiningCenter.CurrentErrorCode != MachiningCenter.ErrorCode.None;
        _door.Value = _machiningCenter.DoorOpened;
        _progress.Value = _machiningCenter.Progress;

        // Status is published in every context, but commands are only sent during run.
        if (mediator.Current != Contexts.Run) return;
        _machiningCenter.MakeLids = _makeLids.Value;

        // Stop takes priority over Reset, which takes priority over Start; the chosen command is
        // re-issued every frame while its bit stays set.
        if (_stop.Value) _machiningCenter.CommandStop();
        else if (_reset.Value) _machiningCenter.CommandReset();
        else if (_start.Value) _machiningCenter.CommandStart();
    }

    protected override void OnIONamesChanged()
    {
        base.OnIONamesChanged();
        _switchBoard.startLabel.text = Localization.Get("$C_MachiningCenter_StartLabel_NAME");
        _switchBoard.stopLabel.text = Localization.Get("$C_MachiningCenter_StopLabel_NAME");
        _switchBoard.resetLabel.text = Localization.Get("$C_MachiningCenter_ResetLabel_NAME");
        _switchBoard.emergencyLabel.text = Localization.Get("$C_MachiningCenter_EmergencyLabel_NAME");
    }

    public override bool Deserialize(XmlNode node, System.Version version)
    {
        bool r = base.Deserialize(node, version);

        // Only data of versions below 2.0.48 gets the door and progress adjustment.
        if (version < new System.Version(2, 0, 48))
        {
            StartCoroutine(FillRotateIO());
        }
        return r;
    }

    private IEnumerator FillRotateIO()
    {
        // Waits one frame, then frees the memory of door and progress and names both "-".
        yield return null;

        _door.GetFreeMemory();
        _door.Name = "-";

        _progress.GetFreeMemory();
        _progress.Name = "-";
    }

    #endregion
}
