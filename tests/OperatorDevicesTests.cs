using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PartBench;

public class OperatorDevicesTests
{
    /// <summary>At the point, turned so that the camera looks along its right axis, as its dial is worked.</summary>
    static void FacingAcross(Component part, Vector3 at)
    {
        part.transform.SetPositionAndRotation(at, Camera.main.transform.rotation * Quaternion.Euler(0f, -90f, 0f));
    }

    [Fact]
    public void PushButtonsReportMomentaryAlternateAndNormallyClosedContacts()
    {
        Scene();
        Vector3 at = InView();
        PushButtonNO button = PushButton<PushButtonNO>(at, null, typeof(PushButtonMomentary), typeof(PushButtonAlternate));
        PushButtonNC stop = PushButton<PushButtonNC>(at + Vector3.up * 5f, null, typeof(PushButtonMomentary));
        Run();

        Point<BitOutput>(button, "Light").Value = true;
        EngineInput.PressMouseButton(0);
        Over(at);
        Assert.True(Point<BitInput>(button, "OnOff").Value && button.LightButtonOn);
        EngineInput.ReleaseMouseButton(0);
        Over(at, 0.5f);
        Assert.False(Point<BitInput>(button, "OnOff").Value);
        Assert.True(Point<BitInput>(stop, "OnOff").Value);

        button.SetOperatingMode(1);
        Click(at);
        Assert.True(Point<BitInput>(button, "OnOff").Value);
        Click(at);
        Assert.False(Point<BitInput>(button, "OnOff").Value);
    }

    [Fact]
    public void APotentiometerTurnedAnEighthReportsAQuarterOfItsRange()
    {
        Scene();
        Vector3 at = InView();
        Potentiometer pot = Part<Potentiometer>(p =>
        {
            FacingAcross(p, at);
            (p.buttonAxis, p.button) = (Node(p, "Axis"), Body(p, "Knob", at, Vector3.one * 0.05f, 0f).transform);
            p.GetComponent<PotentiometerBaseOM>().resetPosition = Potentiometer.PositionMode.Middle;
        }, typeof(PotentiometerBaseOM));
        Run();

        Drag(at + pot.transform.forward * 0.04f, at + (pot.transform.up + pot.transform.forward) * 0.04f);

        Assert.Equal(5f, Point<FloatInput>(pot, "SetValue").Value, 1);
    }

    [Fact]
    public void ASelectorTurnedByTheMouseReportsItsSecondPosition()
    {
        Scene();
        Vector3 at = InView();
        Selector selector = Part<Selector>(s =>
        {
            FacingAcross(s, at);
            (s.root, s.button) = (s.transform, Body(s, "Knob", at, Vector3.one * 0.05f, 0f).transform);
            Animation turns = Add<Animation>(s);
            foreach (string name in new[] { "SelectorType1", "SelectorType2", "SelectorType3" })
            {
                var clip = new AnimationClip { name = name };
                clip.SetCurve("Knob", typeof(Transform), "localEulerAngles.x", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 90f)));
                turns.AddClip(clip, name);
            }
            // The turn's clip tells the selector where it stops: position 0 at its start, position 1 at its end.
            AnimationClip type1 = turns["SelectorType1"].clip;
            type1.AddEvent(new AnimationEvent { functionName = "SetAtPosition0", time = 0f, intParameter = (int)Selector.SelectorType.Type1 });
            type1.AddEvent(new AnimationEvent { functionName = "SetAtPosition1", time = 1f, intParameter = (int)Selector.SelectorType.Type1 });
        }, typeof(SelectorType1));
        Run();
        Assert.True(Point<BitInput>(selector, "State0").Value);

        Drag(at, at + selector.transform.up * 0.05f + selector.transform.forward * 0.1f);
        AnimationState turning = selector.GetComponent<Animation>()["SelectorType1"];
        Assert.True(turning.enabled && turning.speed > 0f);
        Seconds(0.6f);

        Assert.True(Point<BitInput>(selector, "State1").Value);
        Assert.False(Point<BitInput>(selector, "State0").Value);
    }

    [Fact]
    public void AnEmergencyStopLatchesOpenWhenPushedAndClosesWhenTurned()
    {
        Scene();
        Vector3 at = InView();
        EmergencyStopButton stop = Part<EmergencyStopButton>(e => e.button = Body(e, "Mushroom", at, Vector3.one * 0.05f, 0f).transform,
            typeof(EmergencyStopButtonDefault));
        Run();
        Seconds(0.1f);
        Assert.True(Point<BitInput>(stop, "OnOff").Value);

        Click(at);
        Assert.False(Point<BitInput>(stop, "OnOff").Value);
        Click(at);
        Assert.True(Point<BitInput>(stop, "OnOff").Value);
        Assert.Equal(300f, stop.button.localRotation.eulerAngles.y, 1);
    }

    [Fact]
    public void LightsFollowTheirOutputs()
    {
        Scene();
        LightIndicator lamp = Part<LightIndicator>(null, typeof(LightIndicatorDefault));
        StackLight stack = Part<StackLight>(null, typeof(StackLightDefault));
        WarningLight warning = Part<WarningLight>(w => w.lampPivot = Node(w, "Lamp"), typeof(WarningLightDefault));
        Run();

        Point<BitOutput>(lamp, "OnOff").Value = true;
        Point<BitOutput>(stack, "YellowLight").Value = true;
        Point<BitOutput>(warning, "OnOff").Value = true;
        Seconds(0.1f);

        Assert.True(lamp.On);
        Assert.Equal(Point<BitOutput>(lamp, "OnOff").Name, lamp.label.text);
        Assert.Equal((false, true, false), (stack.GreenOn, stack.YellowOn, stack.RedOn));
        Assert.True(warning.beam.enabled && warning.flare.enabled);
        Assert.NotEqual(0f, warning.lampPivot.eulerAngles.y);
    }

    [Fact]
    public void ASirenSoundsWhileOnAndFadesOutOverItsFadeTime()
    {
        Scene();
        AudioSource sound = null;
        AlarmSiren siren = Part<AlarmSiren>(s =>
        {
            sound = s.GetComponent<AudioSource>();
            (sound.clip, sound.loop, sound.volume) = (AudioClip.Create("Siren", 44100, 1, 44100, false), true, 0.8f);
        }, typeof(AlarmSirenDefault));
        Run();

        Point<BitOutput>(siren, "OnOff").Value = true;
        Seconds(0.5f);
        Assert.True(sound.isPlaying);
        Point<BitOutput>(siren, "OnOff").Value = false;
        Seconds(1.5f);
        Assert.Equal(0.4f, sound.volume, 1);
        Seconds(1.6f);
        Assert.False(sound.isPlaying);
    }

    [Fact]
    public void ADigitalDisplayShowsIntFloatBcdAndHexValuesAndInvPastSixDigits()
    {
        Scene();
        DigitalDisplay display = Part<DigitalDisplay>(d => d.display = Add<Text>(Node(d, "Digits")),
            typeof(DigitalDisplayIntOM), typeof(DigitalDisplayFloatOM), typeof(DigitalDisplayBCDOM), typeof(DigitalDisplayHexOM));
        Run();
        string Show<P>(int mode, Action<P> set) where P : PointIO
        {
            display.SetOperatingMode(mode);
            set(Point<P>(display, "Value"));
            Seconds(0.05f);
            return display.display.text;
        }

        Assert.Equal("42", Show<IntOutput>(0, p => p.Value = 42));
        Assert.Equal("inv", Show<IntOutput>(0, p => p.Value = 1234567));
        Assert.Equal("3.14", Show<FloatOutput>(1, p => p.Value = 3.14159f));
        Assert.Equal("1234", Show<IntOutput>(2, p => p.Value = 0x1234));
        Assert.Equal("inv", Show<IntOutput>(2, p => p.Value = 0x12A));
        Assert.Equal("0000FF", Show<IntOutput>(3, p => p.Value = 255));
    }

    [Fact]
    public void ASafetyDoorClickedOpenIsNoLongerClosedUntilTheSceneIsReset()
    {
        Scene();
        Vector3 at = InView();
        SafetyDoor door = Part<SafetyDoor>(d =>
        {
            d.hinge = Hinge(d, "Door", at, 0f, 90f, null, 45f);
            (d.doorRB, d.doorTransform) = (Rb(d.hinge), d.hinge.transform);
        }, typeof(SafetyDoorDefault));
        Run();
        Seconds(0.1f);
        Assert.True(Point<BitInput>(door, "OnOff").Value);

        Click(at);
        Seconds(0.5f);
        Assert.False(Point<BitInput>(door, "OnOff").Value);
        TestScene.Get<FactoryIO.Scripting.Scene>().Reset();
        Seconds(0.1f);
        Assert.True(Point<BitInput>(door, "OnOff").Value);
    }
}
