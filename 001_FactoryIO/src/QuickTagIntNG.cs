/*
 * Shows one integer tag row. The value field is filled from the point's integer value and tinted
 * each frame by its forced or non-zero state. On deselection, a parsed integer is submitted as a
 * forced-value change.
 */
using UnityEngine;

public class QuickTagIntNG : QuickTagNG
{
    public Color offColor;
    public Color onColor;
    public Color forcedColor;

    UIInput valueInput;
    IntIO intIO;

    protected override void Awake()
    {
        base.Awake();
        valueInput = transform.Find("ValueInput").GetComponent<UIInput>();
    }


    public override void SetIO(PointIO pointIO)
    {
        // A point that is not an IntIO leaves intIO null and passes null to the base, so every
        // method here and in the base returns early. intIO must be set before base.SetIO, because
        // that call runs ConfigValue, which reads it.
        intIO = pointIO as IntIO;

        base.SetIO(intIO);
    }

    protected override void Update()
    {
        if (intIO == null)
            return;

        base.Update();

        // Forcing takes precedence over the value: a forced point shows forcedColor, otherwise a
        // value of 5 or -1 gives onColor and 0 gives offColor.
        valueInput.SetActiveColor(intIO.UseForcedValue ? forcedColor : intIO.Value != 0 ? onColor : offColor);
    }

    protected override void ConfigValue()
    {
        if (intIO == null)
            return;

        UpdateNameInput();
        valueInput.value = intIO.Value.ToString();
    }

    public void ValueInputSelected()
    {
        if (intIO == null)
            return;

        valueInput.GetComponent<PropertyBinding>().enabled = false;
    }

    public void ValueInputDeselected()
    {
        if (intIO == null)
            return;

        int val;
        // Text that is not an integer submits nothing, but the binding is still re-enabled.
        if (int.TryParse(valueInput.value, out val))
        {
            PointIOProxy proxy = new PointIOProxy(PointIO);
            proxy.ForcedValueObject = val;
            ui.AddChangePointIOCommand(PointIO, proxy, "[Tag Force]");
        }

        valueInput.GetComponent<PropertyBinding>().enabled = true;
    }

    public string ForcedValue
    {
        get
        {
            if (intIO == null)
                return "0";

            return intIO.Value.ToString();
        }
    }
}
