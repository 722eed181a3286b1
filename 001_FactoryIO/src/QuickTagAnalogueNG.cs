/*
 * Shows a quick tag for an analogue point: a slider whose label follows the point's value and
 * whose foreground sprite switches to the forced sprite while the point uses a forced value. SetIO
 * keeps the point as a FloatIO; with any other point type, Update, ConfigValue and ForcedValue do
 * nothing. ConfigValue sets the slider up for one-sided or symmetric ranges, and ForcedValue
 * converts between the slider's normalised scale and the point's own range.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuickTagAnalogueNG : QuickTagNG
{
    // Public fields
    public string defaultSprite;
    public string forcedSprite;

    // Fields
    private UISliderBothWaysNG valueSlider;
    private UISprite sliderForgroundSprite;
    private UILabel valueSliderLabel;
    private UISprite valueSliderOrigin;
    /// <summary>
    /// Starts at 0, so Update rewrites the label only after the value first differs from 0;
    /// ConfigValue sets the initial text.
    /// </summary>
    private float cachedAnalogueValue = 0.0f;
    private FloatIO analogueIO;

    // Methods

    protected override void Awake()
    {
        base.Awake();

        valueSlider = transform.Find("ValueSlider").GetComponent<UISliderBothWaysNG>();
        sliderForgroundSprite = valueSlider.foregroundWidget.GetComponent<UISprite>();
        valueSliderLabel = valueSlider.transform.Find("Label").GetComponent<UILabel>();
        valueSliderOrigin = valueSlider.transform.Find("Origin").GetComponent<UISprite>();
    }

    public override void SetIO(PointIO pointIO)
    {
        // Assigned before the base call so the typed field is already set when the base setup
        // runs; a point that is not a FloatIO leaves it null.
        analogueIO = pointIO as FloatIO;
        base.SetIO(pointIO);
    }

    protected override void Update()
    {
        if (analogueIO == null)
            return;

        base.Update();

        // Update the slider
        sliderForgroundSprite.spriteName = analogueIO.UseForcedValue ? forcedSprite : defaultSprite;

        // The label is rebuilt only when the value changes, with one decimal place, so for example
        // 3.14 is shown as "3.1".
        if (cachedAnalogueValue != analogueIO.Value)
        {
            valueSliderLabel.text = analogueIO.Value.ToString("0.0");
            cachedAnalogueValue = analogueIO.Value;
        }
    }

    protected override void ConfigValue()
    {
        if (analogueIO == null)
            return;

        UpdateNameInput();

        valueSliderLabel.text = analogueIO.Value.ToString("0.0");
        // A symmetric point makes the slider run both ways and shows the origin marker; otherwise
        // the marker is hidden.
        valueSlider.bothWays = analogueIO.IsSymmetric;
        valueSliderOrigin.gameObject.SetActive(analogueIO.IsSymmetric);

        valueSlider.ForceUpdate();
    }

    // Properties

    public float ForcedValue
    {
        get
        {
            if (analogueIO == null)
                return 0.0f;

            // Passes the point's MinValue to MaxValue as the source range and -1 to 1 (symmetric)
            // or 0 to 1 as the target range.
            return DriverUtils.LinearizedValue(analogueIO.Value, analogueIO.MinValue, analogueIO.MaxValue, analogueIO.IsSymmetric ? -1 : 0.0f, 1.0f);
        }
        set
        {
            if (analogueIO == null)
                return;

            // Uses the same two ranges as the getter with source and target swapped, and writes
            // the result to the point's forced value.
            analogueIO.ForcedValue = DriverUtils.LinearizedValue(value, analogueIO.IsSymmetric ? -1 : 0.0f, 1.0f, analogueIO.MinValue, analogueIO.MaxValue);
        }
    }
}
