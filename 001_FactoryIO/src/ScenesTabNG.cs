/*
 * Base for tabs that lay out scene tiles in a scrollable NGUI grid. Subclasses choose which tile
 * dictionary to show and handle click, double-click and delete. Populating sorts tiles by the
 * order settings stored on the shared UI component, claims each tile by setting its Container,
 * fixes its sibling order, and recomputes the column count from screen width. Start subscribes to
 * the preview manager's PreviewsChanged, and OnDestroy unsubscribes. SetContext must run before
 * the column count is meaningful.
 */
using System.Collections.Generic;
using System.Linq;
using FactoryIO.Scripting;
using SFB;
using UnityEngine;

public abstract class ScenesTabNG : ContentWindowNG
{
    public ScenePreviewManagerNG _previewManager;
    private UI _ui;
    protected SceneProxy _sceneProxy;
    protected UIGrid _scenesGrid;
    private UIWidget _scenesContainer;
    private int _contentsWidthDifference;

    public UIGrid Grid => this._scenesGrid;

    public int OrderBy
    {
        // Without a UI component the order reads as 0 and setting it does nothing.
        get => this._ui == null ? 0 : (int) this._ui.OrderSceneListBy;
        set
        {
            if (this._ui == null)
                return;
            this._ui.OrderSceneListBy = (UI.OrderCriteria) value;
            // The sort setting lives on the shared UI component; this tab's grid is repopulated at
            // once.
            this.PopulateScenesItemsGrid();
        }
    }

    public bool ReverseOrder
    {
        get => this._ui != null && this._ui.ReverseSceneListOrder;
        set
        {
            if (this._ui == null)
                return;
            this._ui.ReverseSceneListOrder = value;
            this.PopulateScenesItemsGrid();
        }
    }

    public string MyScenesFolder
    {
        get => this._sceneProxy?.my_scenes_path ?? string.Empty;
        set
        {
            // Empty paths are ignored, so a cancelled or blank choice keeps the current folder.
            if (this._sceneProxy == null || string.IsNullOrEmpty(value))
                return;
            this._sceneProxy.my_scenes_path = value;
        }
    }

    protected abstract Dictionary<string, SceneItemNG> GetSceneItems();

    public abstract void SceneItemClicked(SceneItemNG sceneItem);

    public abstract void SceneItemDoubleClicked(SceneItemNG sceneItem);

    public abstract void SceneItemDeleteClicked(SceneItemNG sceneItem);

    protected override void Awake()
    {
        base.Awake();
        var scripting = GameObject.FindWithTag("Scripting");
        this._ui = scripting.GetComponent<UI>();
        this._scenesContainer = this.transform.Find("ScenesContainer").GetComponent<UIWidget>();
        this._scenesGrid = this._scenesContainer.transform.Find("Grid").GetComponent<UIGrid>();
    }

    private void Start() => this._previewManager.PreviewsChanged += new System.Action(this.UpdateScenesItemsGrid);

    protected override void OnDestroy()
    {
        base.OnDestroy();
        this._previewManager.PreviewsChanged -= new System.Action(this.UpdateScenesItemsGrid);
    }

    public override void UpdateContents()
    {
        base.UpdateContents();
        this.ConfigScenesItemsGrid();
    }

    public override void OnContextWindowShow()
    {
        base.OnContextWindowShow();
        // Activating the manager rebuilds its tiles first; the grid is then filled from the fresh
        // dictionary.
        this._previewManager.Active = true;
        this.PopulateScenesItemsGrid();
    }

    protected void SetContext(WindowSidebarContentNG context, SceneProxy sceneProxy)
    {
        this.Initialize();
        this._sceneProxy = sceneProxy;
        UIPanel component = this.scrollView.GetComponent<UIPanel>();
        // This sums the horizontal pixels the grid cannot use: the sidebar's right anchor plus the
        // left insets, minus the right insets. For example, a sidebar of 300 with left insets 10
        // and 5 and right insets -10 and -5 gives 300 + 15 - (-15) = 330.
        this._contentsWidthDifference = context.Sidebar.GetComponent<UIRect>().rightAnchor.absolute + (component.leftAnchor.absolute + this._scenesContainer.leftAnchor.absolute) - (component.rightAnchor.absolute + this._scenesContainer.rightAnchor.absolute);
    }

    private void UpdateScenesItemsGrid()
    {
        // Preview changes are ignored while this tab is hidden; OnContextWindowShow repopulates
        // when it is shown again.
        if (!this.isActiveAndEnabled)
            return;
        this.PopulateScenesItemsGrid();
    }

    private void PopulateScenesItemsGrid()
    {
        IEnumerable<SceneItemNG> collection = this.GetSceneItems().Values;
        // Other criteria leave the tiles in dictionary order.
        switch ((UI.OrderCriteria) this.OrderBy)
        {
            case UI.OrderCriteria.Name:
                collection = collection.OrderBy<SceneItemNG, string>((System.Func<SceneItemNG, string>) (i => i.SceneInfo.Name));
                break;
            case UI.OrderCriteria.Date:
                collection = collection.OrderBy<SceneItemNG, System.DateTime>((System.Func<SceneItemNG, System.DateTime>) (i => i.SceneInfo.Date));
                break;
        }
        if (this.ReverseOrder)
            collection = collection.Reverse<SceneItemNG>();
        int num = 0;
        foreach (SceneItemNG sceneItemNg in collection)
        {
            // Tiles may currently belong to another tab; setting Container pulls each one into
            // this grid.
            sceneItemNg.Container = this;
            // The sibling index carries the sort order into the grid's child order.
            sceneItemNg.transform.SetSiblingIndex(num);
            ++num;
        }
        this.ConfigScenesItemsGrid();
    }

    public void CurrentFolderClicked()
    {
        string myScenesFolder = this.MyScenesFolder;
        string[] strArray = StandaloneFileBrowser.OpenFolderPanel(string.Empty, myScenesFolder, false);
        // A cancelled dialog returns an empty array and leaves the folder unchanged.
        if (strArray.Length == 0)
            return;
        this.MyScenesFolder = strArray[0];
    }

    public void ConfigScenesItemsGrid()
    {
        int num = Screen.width - this._contentsWidthDifference;
        // Columns are the free width divided by cell width, rounded down. For example, a screen
        // 1920 wide minus 330 leaves 1590, and with cells 200 wide floor(7.95) gives 7 per line.
        this._scenesGrid.maxPerLine = Mathf.FloorToInt((float) num / this._scenesGrid.cellWidth);
        this._scenesGrid.repositionNow = true;
    }

    public override void OnScreenResize()
    {
        base.OnScreenResize();
        this.ConfigScenesItemsGrid();
    }
}
