using System.Collections.Generic;

/// <summary>
/// Snapshot of a part's settings for undo, copy and paste: its operating mode, its colour and one PointIOProxy per
/// point of that mode's groups (the encoder's points excepted: the encoder keeps its own). LoadProxy puts them on a
/// part of the same kind, the points in the same order.
/// </summary>
public class ComponentIOProxy
{
    public int OperatingModeIndex { get; }

    /// <summary>
    /// -1 for a part with no colour choice.
    /// </summary>
    public int ColorIndex { get; }

    public List<PointIOProxy> Points { get; } = new List<PointIOProxy>();

    public ComponentIOProxy(ComponentIO component)
    {
        OperatingModeIndex = component.CurrentOperatingMode;
        ColorIndex = component.ColorChoice != null ? component.ColorChoice.ChoiceIndex : -1;
        foreach (PointIO point in PointsOf(component))
            Points.Add(new PointIOProxy(point));
    }

    public virtual void LoadProxy(ComponentIO component)
    {
        if (component.CurrentOperatingMode != OperatingModeIndex)
            component.SetOperatingMode(OperatingModeIndex);

        if (ColorIndex >= 0 && component.ColorChoice != null)
            component.ColorChoice.ChoiceIndex = ColorIndex;

        int i = 0;
        foreach (PointIO point in PointsOf(component))
        {
            if (i == Points.Count)
                break;
            Points[i++].LoadProxy(point);
        }
    }

    private static IEnumerable<PointIO> PointsOf(ComponentIO component)
    {
        if (component.CurrentOperatingMode < 0)
            yield break;

        OperatingMode mode = component.OperatingModes[component.CurrentOperatingMode];
        foreach (GroupIO group in mode.GroupsIO)
        {
            if (group == mode.EncoderGroup)
                continue;
            foreach (PointIO point in group.BinaryInputs) yield return point;
            foreach (PointIO point in group.BinaryOutputs) yield return point;
            foreach (PointIO point in group.AnalogueInputs) yield return point;
            foreach (PointIO point in group.AnalogueOutputs) yield return point;
            foreach (PointIO point in group.IntegerInputs) yield return point;
            foreach (PointIO point in group.IntegerOutputs) yield return point;
        }
    }
}
