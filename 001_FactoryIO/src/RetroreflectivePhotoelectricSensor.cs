/*
 * Photoelectric sensor whose beam must return from a mirror. DetectObject runs the base detection
 * and notes whether the closest hit is a mirror facing the beam. Update latches that base
 * detection as the sync state while in Edit mode, and in Run mode sets voltage and the output
 * light. Detected is true only when the beam was synched in Edit and currently reaches a facing
 * mirror, so true means the beam is unbroken.
 */
using BulletSharp;
using UnityEngine;

public class RetroreflectivePhotoelectricSensor : Sensor
{
    static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    public Color beamInterrupedColor = Color.black;
    public Color beamNotInterruptedColor = Color.yellow;
    public int outputMaterialIndex = 0;
    public int statusMaterialIndex = 0;

    /// <summary>
    /// Copied from _detected on every unpaused Edit frame and left unchanged through Run.
    /// </summary>
    bool _synched;
    bool _hittingMirror;
    Color _outputMaterialColor;
    Color _statusMaterialColor;

    protected override bool DetectObject(out float distance)
    {
        // Cleared first so a miss never leaves a stale mirror flag.
        _hittingMirror = false;
        var detected = base.DetectObject(out distance);
        if (detected)
        {
            // An absolute cosine above 0.93 accepts a mirror tilted up to about 21.6 degrees from
            // facing the beam.
            var dot = Mathf.Abs(Vector3.Dot(_closestHitResult.hitNormal, RangeRay.direction));
            _hittingMirror = _closestHitResult.btShape.material == ShapeMaterial.mirror && dot > 0.93f;
        }

        return detected;
    }

    protected override void ResetState()
    {
        // Keeps the base detection value across the base reset.
        var detected = _detected;
        base.ResetState();
        _detected = detected;
        SetOutputMaterialColor(beamNotInterruptedColor);
    }

    protected override void Update()
    {
        if (BtDiscreteDynamicsWorld.Instance == null) return;

        _detectionLine.enabled = !HideDetectionLine &&
                                 (mediator.Current == Contexts.Edit || scene.DebugSensorRange);

        // While paused, line visibility still updates but voltage and lights freeze.
        if (scene.Paused) return;

        if (mediator.Current == Contexts.Run)
        {
            Voltage = CalculateAnalogSignal(_hitDistance);
            // Detected means the beam reaches the mirror, so it shows the not-interrupted colour.
            SetOutputMaterialColor(Detected ? beamNotInterruptedColor : beamInterrupedColor);
        }
        else
        {
            _synched = _detected;
            SetOutputMaterialColor(beamInterrupedColor);
            SetStatusMaterialColor(_detected ? onColor : offColor);
        }
    }

    public override bool Detected => _detected && _synched && _hittingMirror;

    void SetOutputMaterialColor(Color color)
    {
        // The cached colour skips redundant emissive updates.
        if (color == _outputMaterialColor) return;
        _outputMaterialColor = color;
        Common.SetEmissiveColor(emissiveRenderer, outputMaterialIndex, color);
    }

    void SetStatusMaterialColor(Color color)
    {
        if (color == _statusMaterialColor) return;
        _statusMaterialColor = color;
        Common.SetEmissiveColor(emissiveRenderer, statusMaterialIndex, color);
    }
}
