using FactoryIO.Scripting;
using TMPro;
using UnityEngine;
using Xunit;
using static PartBench;

public class PointTagsTests
{
    static Tag3D TagPrefab()
    {
        Transform prefabs = Node(null, "Prefabs"), tag = Node(prefabs, "Tag3D"), text = Node(tag, "Text");
        prefabs.gameObject.SetActive(false);
        Add<BoxCollider>(Add<TextMeshPro>(text));
        Add<MeshRenderer>(Node(text, "OpenFailure"));
        Add<MeshRenderer>(Node(text, "ShortFailure"));
        Node(text, "HighlightFront");
        Tag3D prefab = Add<Tag3D>(tag);
        prefab.forcedOnColor = Color.yellow;
        return prefab;
    }

    [Fact]
    public void APartsPointsGetTagsStackedAsShownForcedAndFaultedAndQuickTagsThatForceThem()
    {
        Scene();
        UI ui = TestScene.Get<UI>();
        QuickTagsTableNG quickTags = GameObject.FindWithTag("UiBase").transform.Find("QuickTagsTable").GetComponent<QuickTagsTableNG>();
        Vector3 at = InView();
        Tag3DAnchor anchor = null;
        PushButtonNO button = PushButton<PushButtonNO>(at, b =>
        {
            (anchor = Add<Tag3DAnchor>(Node(b, "Anchor", at))).tagPrefab = TagPrefab();
            b.GetComponent<PushButtonMomentary>().anchor = anchor.transform;
            Add<GroupIO3DManager>(b);
        }, typeof(PushButtonMomentary));
        Run();
        BitInput contact = Point<BitInput>(button, "OnOff");
        BitOutput light = Point<BitOutput>(button, "Light");

        Assert.Equal(new PointIO[] { contact, light }, anchor.Tags.ConvertAll(t => t.PointIO));
        Tag3D contactTag = anchor.Tags[0], lightTag = anchor.Tags[1];
        ui.SensorTagsVisible = false;
        Assert.False(contactTag.gameObject.activeSelf);
        Assert.Equal(0f, lightTag.transform.localPosition.y);
        ui.SensorTagsVisible = true;

        ui.AddAllQuickTags();
        Seconds(0.1f);
        Assert.Equal(2, quickTags.GridTransform.childCount);
        Assert.True(lightTag.transform.Find("Text/HighlightFront").gameObject.activeSelf);
        quickTags.GridTransform.GetChild(1).GetComponent<QuickTagBinaryNG>().ForcedButtonClicked();
        contact.ShortCircuit = true;
        Seconds(0.1f);

        Assert.True(light.UseForcedValue && button.LightButtonOn);
        Assert.Equal(Color.yellow, lightTag.GetComponentInChildren<TextMeshPro>().color);
        Assert.True(contactTag.transform.Find("Text/ShortFailure").GetComponent<Renderer>().enabled && contact.Value);
    }
}
