/*
 * Drives a PopUpWheelSorter from four binary outputs, adding a reverse bit so the wheels can spin
 * either way. In run mode, Update turns the bits every frame into the sorter's height, wheel speed
 * and heading targets.
 */
using BulletSharp;
using UnityEngine;

public class PopUpWheelSorterDoubleBinary : OperatingMode
{
    private PopUpWheelSorter _sorter;
    private BitOutput _left = new BitOutput("$C_PopUpWheelSorter_OM_Default_T_Left_NAME"),
        _right = new BitOutput("$C_PopUpWheelSorter_OM_Default_T_Right_NAME"),
        _forward = new BitOutput("$C_PopUpWheelSorter_OM_Default_T_Roll_NAME"),
        _backward = new BitOutput("$C_PopUpWheelSorter_OM_Default_T_Reverse_NAME");

    public Transform anchorLeft;
    public Transform anchorRight;
    public Transform anchorForward;
    public Transform anchorBackwards;

    protected override void Awake()
    {
        base.Awake();
        _sorter = component as PopUpWheelSorter;

        CreateGroupIO("Left", anchorLeft, _left);
        CreateGroupIO("Right", anchorRight, _right);
        CreateGroupIO("Forward", anchorForward, _forward);
        CreateGroupIO("Backwards", anchorBackwards, _backward);
    }

    void Update()
    {
        if (mediator.Current != Contexts.Run) return;

        // Forward and reverse equal, whether both set or both clear, lowers the frame and stops
        // the wheels. Otherwise the frame rises and the wheels run at WheelsSpeed: +1.5 m/s for
        // forward and -1.5 m/s for reverse with the default speed.
        bool bothValues = _forward.Value == _backward.Value;
        _sorter.AxisTargetPosition = bothValues ? _sorter.AxisMinPosition : _sorter.AxisMaxPosition;
        _sorter.WheelsTargetSpeed = bothValues ? 0 : _sorter.WheelsSpeed * (_forward.Value ? 1 : -1);
        // A single set steering bit picks its side; both or neither keep the middle heading.
        _sorter.RollerTargetDirection = _left.Value == _right.Value ?
            _sorter.RollerMiddleDirection : (_left.Value ?
            _sorter.RollerLeftDirection : _sorter.RollerRightDirection);
    }
}
