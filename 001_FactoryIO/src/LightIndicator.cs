/*
 * Models a lamp whose emissive material shows onColor while On is true and offColor otherwise. An
 * operating mode sets On, and Update applies it each Run frame unless the scene is paused. An
 * optional ColorChoice supplies both colors and repaints the lamp when the choice changes.
 * ResetState turns the lamp off on the switch to Edit.
 */
using UnityEngine;
using UnityEngine.UI;

public class LightIndicator : ComponentIO {

    public Color        onColor = Color.green;
    public Color        offColor = Color.gray;
    public Renderer     emissiveRenderer;
    public Text         label;

    public bool         On { get; set; }

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    #region Messages

    private void Start() {
        if (ColorChoice != null) {
            // The local function is subscribed to Changed and also called once to apply the
            // current choice immediately.
            void OnColorChoiceChange(ColorDefinition color) {
                onColor = color.Primary;
                offColor = color.Secondary;
                Common.SetEmissiveColor(emissiveRenderer, 0, On ? onColor : offColor);
            }

            ColorChoice.Changed += OnColorChoiceChange;
            OnColorChoiceChange(ColorChoice.Current);
        }

        // Start always ends showing offColor, overriding whatever the color handler just painted.
        Common.SetEmissiveColor(emissiveRenderer, 0, offColor);
    }

    #endregion

    #region Protected instance methods

    protected override void OnChangeToEdit() {
        ResetState();
    }

    protected override void ResetState() {
        On = false;
        Common.SetEmissiveColor(emissiveRenderer, 0, offColor);
    }

    #endregion

    #region Private methods

    private void Update() {
        if (mediator.Current == Contexts.Run && !scene.Paused)
            Common.SetEmissiveColor(emissiveRenderer, 0, On ? onColor : offColor);
    }

    public string LabelText {
        get { return label.text; }
        set { label.text = value; }
    }

    #endregion

    #region Private Data

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    #endregion

}
