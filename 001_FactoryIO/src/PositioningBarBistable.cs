/*
 * Operating mode for the PositioningBar with two binary outputs, raise and clamp, and two binary
 * inputs reporting the lift limit and the clamped state. The inputs are refreshed every frame,
 * even outside run mode, while the motor targets are written only in run mode.
 */
using UnityEngine;

public class PositioningBarBistable : OperatingMode
{
    private BitOutput _up = new BitOutput("$C_PositioningBar_OM_Default_T_Raise_NAME"),
        _pull = new BitOutput("$C_PositioningBar_OM_Default_T_Clamp_NAME");

    private BitInput _structureLimit = new BitInput("$C_PositioningBar_OM_Default_T_TopLimit_NAME"),
        _clamped = new BitInput("$C_PositioningBar_OM_Default_T_Clamped_NAME");

    private PositioningBar _positioningBar;
    public Transform clampAnchor;

    protected override void Awake()
    {
        base.Awake();
        _positioningBar = GetComponent<PositioningBar>();

        CreateGroupIO("Default", anchor, _up, _structureLimit);
        CreateGroupIO("clampGroupIO", clampAnchor, _pull, _clamped);
    }

    void Update()
    {
        _structureLimit.Value = _positioningBar.StructureLimitReached;
        _clamped.Value = _positioningBar.Clamped;

        if (mediator.Current != Contexts.Run) return;

        // Raise set lifts at StructureDefaultSpeed and clear lowers at the same speed, so the lift
        // is always driven.
        _positioningBar.StructureTargetSpeed =
            _positioningBar.StructureDefaultSpeed * (_up.Value ? 1 : -1);

        // Clamp set drives the clamp positive at the slow speed; clear drives it back at the full
        // default speed.
        _positioningBar.ClampTargetSpeed =
                _pull.Value ? _positioningBar.ClampSlowSpeed : -_positioningBar.ClampDefaultSpeed;
    }
}
