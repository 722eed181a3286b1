/*
 * Default remover mode. It copies one remove bit, whose forced value is set to true and enabled,
 * into Remover.Remove every frame. The remover then removes every item whose choice is Used.
 */
using UnityEngine;
using System;
using BulletSharp;
using Object = UnityEngine.Object;

public class RemoverDefault : OperatingMode
{
    private BitOutput _remove = new BitOutput("$C_Remover_OM_Default_T_Remove_NAME");

    private Remover _remover;

    protected override void Awake()
    {
        base.Awake();

        _remover = component as Remover;

        _remove.ForcedValue = true;
        _remove.UseForcedValue = true;

        this.CreateGroupIO("Default", anchor, _remove);
    }

    void Update()
    {
        _remover.Remove = _remove.Value;
    }

}
