/*
 * Scene tab for the user's own scenes. It forwards item clicks and delete clicks to the
 * OpenWindowNG given in SetContext, ignores double clicks, and sets its title from the item count
 * and the default scenes path.
 */
using FactoryIO.Scripting;
using System.Collections.Generic;

public class OWMyscenesTabNG : ScenesTabNG
{
    private OpenWindowNG _context;
    private UILabel _titleLabel;

    protected override void Awake()
    {
        base.Awake();

        _titleLabel = transform.Find("TitleLabel").GetComponent<UILabel>();
    }

    public virtual void SetContext(OpenWindowNG context, SceneProxy sceneProxy)
    {
        base.SetContext(context, sceneProxy);
        // Kept because the click handlers forward to it; SetContext must run before any item is
        // clicked.
        _context = context;
    }

    protected override Dictionary<string, SceneItemNG> GetSceneItems()
    {
        Dictionary<string, SceneItemNG> items = _previewManager.SceneItems;

        // An empty item set selects the no-scenes text; either text has the default path formatted
        // into it.
        string messageFormat = items.Count > 0 ? Localization.Get("$MM_OpenWindow_MYSCENES_TITLE") : Localization.Get("$MM_OpenWindow_NOSCENES");
        _titleLabel.text = string.Format(messageFormat, _sceneProxy.default_my_scenes_path);

        return items;
    }

    public override void SceneItemClicked(SceneItemNG sceneItem)
    {
        _context.SceneItemClicked(sceneItem);
    }

    public override void SceneItemDoubleClicked(SceneItemNG sceneItem)
    {

    }

    public override void SceneItemDeleteClicked(SceneItemNG sceneItem)
    {
        _context.SceneDeleteClicked(sceneItem);
    }
}
