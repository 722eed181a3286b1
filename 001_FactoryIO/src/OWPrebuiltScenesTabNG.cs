/*
 * Lists the prebuilt scene items instead of the user's, skips the title update, and ignores delete
 * clicks.
 */
using System.Collections.Generic;

public sealed class OWPrebuiltScenesTabNG : OWMyscenesTabNG
{
    protected override Dictionary<string, SceneItemNG> GetSceneItems()
    {
        Dictionary<string, SceneItemNG> items = _previewManager.PrebuiltItems;

        return items;
    }

    public override void SceneItemDeleteClicked(SceneItemNG sceneItem)
    {
        //DO NOTHING, Cannot delete pre-built scenes
    }
}
