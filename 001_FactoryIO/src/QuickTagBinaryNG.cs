/*
 * Shows a quick tag for a binary point as a single button whose sprite encodes both the current
 * value and whether that value is forced. SetIO keeps the point as a BitIO; with any other point
 * type every method does nothing. Clicking the button forces the point to the opposite of its
 * current value through an undoable change command.
 */
using UnityEngine;

public class QuickTagBinaryNG : QuickTagNG
{
    // Public fields
    public string offSprite;
    public string onSprite;
    public string forcedOnSprite;
    public string forcedOffSprite;

    // Fields
    private UIButton valueButton;
    private BitIO binaryIO;

    // Methods

    protected override void Awake()
    {
        base.Awake();

        valueButton = transform.Find("ValueButton").GetComponent<UIButton>();
    }

    public override void SetIO(PointIO pointIO)
    {
        binaryIO = pointIO as BitIO;
        base.SetIO(pointIO);
    }

    protected override void Update()
    {
        if (binaryIO == null)
            return;

        base.Update();

        // Update the button
        if (binaryIO.Value)
            valueButton.normalSprite = binaryIO.UseForcedValue ? forcedOnSprite : onSprite;
        else
            valueButton.normalSprite = binaryIO.UseForcedValue ? forcedOffSprite : offSprite;
    }

    protected override void ConfigValue()
    {
        if (binaryIO == null)
            return;

        UpdateNameInput();
    }

    /// <summary>
    /// Left empty so the base class's use-forced toggle does nothing here; forcing goes through
    /// ForcedButtonClicked instead.
    /// </summary>
    public override void SetUseForcedClicked()
    {
        // no need for this on binary quick tags
    }

    public void ForcedButtonClicked()
    {
        if (binaryIO == null)
            return;

        // Configure the proxy
        PointIOProxy proxy = new PointIOProxy(PointIO);
        proxy.UseForcedValue = true;
        // The forced value is the inverse of the value read now, so a point at true is forced to
        // false and each click flips it.
        proxy.ForcedValueObject = !binaryIO.Value;

        // Apply the change
        ui.AddChangePointIOCommand(PointIO, proxy, "[Tag Force]");

        // Update the UI
        ConfigValue();
        // The UI is refreshed right after the command is added so the tag shows the change without
        // waiting for the next Update.
        UseForcedHovered();
    }
}
