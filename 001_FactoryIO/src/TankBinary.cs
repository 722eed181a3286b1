/*
 * Operating mode that drives the fill and discharge valves from two bit outputs, only while the
 * run context is active.
 */
using UnityEngine;

public class TankBinary : OperatingMode
{
    private BitOutput _fillValve = new BitOutput("$C_Tank_OM_Binary_T_FillValve_NAME");

    private BitOutput _dischargeValve = new BitOutput("$C_Tank_OM_Binary_T_DischargeValve_NAME");

    TankComponentIO _tank;

    public Transform dischargeValveAnchor;

    protected override void Awake()
    {
        base.Awake();

        _tank = GetComponent<TankComponentIO>();

        CreateGroupIO("Fill Valve", anchor, _fillValve);
        CreateGroupIO("Discharge Valve", dischargeValveAnchor, _dischargeValve);
    }

    private void Update()
    {
        if (mediator.Current != Contexts.Run) return;

        // A set bit opens a valve fully (10) and a clear bit closes it (0).
        _tank.topValve.opening = _fillValve.Value ? 10 : 0;
        _tank.bottomValve.opening = _dischargeValve.Value ? 10 : 0;
    }
}
