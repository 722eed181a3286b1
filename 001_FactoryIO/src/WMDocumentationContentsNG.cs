/*
 * Shows the welcome window's learning resources as two grids of clickable cards, one for
 * documentation and one for tutorials, and keeps their layout in step with the screen width. The
 * welcome window first passes itself and the notification manager through SetContext, which also
 * measures the fixed horizontal margins. Later the feed delivers resources to
 * OnLearnResourcesLoaded, which rebuilds both card lists and lays out the grids. ConfigGrids
 * recalculates columns and container heights on content updates and screen resizes, but only once
 * resources have arrived. Clicking a card opens its link, marks it as seen and refreshes the
 * sidebar badges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FactoryIO.Scripting;
using UnityEngine;

public class WMDocumentationContentsNG : ContentWindowNG
{
    /// <summary>
    /// Gap in pixels added below the documentation rows when sizing that container.
    /// </summary>
    private const int ContainersSpacing = 40;

    public GameObject gridItemPrefab;
    private UIWidget _documentationContainer;
    private UIWidget _tutorialContainer;
    private UIWidget _bottomWidget;
    private UIGrid _documentationGrid;
    private UIGrid _tutorialGrid;
    private UILabel _documentationConnectionLabel;
    private UILabel _tutorialConnectionLabel;

    private WelcomeWindowNG _context;
    private NotificationManager _notificationManager;
    /// <summary>
    /// Screen width minus this value gives the width available to each grid; it is computed once in
    /// SetContext.
    /// </summary>
    private int _contentsWidthDifference;
    /// <summary>
    /// Stays false until the feed delivers resources; ConfigGrids does nothing before then, and the
    /// welcome window reads it to decide whether to request the feed.
    /// </summary>
    private bool _resourcesLoaded;

    private List<WMLearnItemNG> _documentationItems = new List<WMLearnItemNG>();
    private List<WMLearnItemNG> _tutorialItems = new List<WMLearnItemNG>();

    protected override void Awake()
    { 
        base.Awake();

        _documentationContainer = transform.Find("DocumentationContainer").GetComponent<UIWidget>();
        _tutorialContainer = transform.Find("TutorialsContainer").GetComponent<UIWidget>();
        _documentationGrid = _documentationContainer.transform.Find("Grid").GetComponent<UIGrid>();
        _tutorialGrid = _tutorialContainer.transform.Find("Grid").GetComponent<UIGrid>();
        _bottomWidget = transform.Find("BottomWidget").GetComponent<UIWidget>();
        _documentationConnectionLabel = _documentationContainer.transform.Find("ConnectionLabel").GetComponent<UILabel>();
        _tutorialConnectionLabel = _tutorialContainer.transform.Find("ConnectionLabel").GetComponent<UILabel>();
    }

    public void SetContext(WelcomeWindowNG context, NotificationManager notificationManager)
    {
        Initialize();

        _context = context;
        _notificationManager = notificationManager;
        // Adds the sidebar's right offset and the left offsets of the scroll panel and container,
        // then subtracts their right offsets, giving the width taken by margins rather than cells.
        // It reads the container found in Awake, so Awake must have run first.
        _contentsWidthDifference =
            context.Sidebar.GetComponent<UIRect>().rightAnchor.absolute +
            scrollView.GetComponent<UIPanel>().leftAnchor.absolute +
            _documentationContainer.leftAnchor.absolute -
            scrollView.GetComponent<UIPanel>().rightAnchor.absolute -
            _documentationContainer.rightAnchor.absolute;
    }

    public void OnLearnResourcesLoaded(LearnResourceInfo[] resourcesInfo)
    {
        _resourcesLoaded = true;
        // The connection labels are hidden once data arrives; on failure they stay visible and
        // show a no-connection message instead.
        _documentationConnectionLabel.gameObject.SetActive(false);
        _tutorialConnectionLabel.gameObject.SetActive(false);

        // Resources of any other type are dropped, and both lists are rebuilt from scratch on
        // every call.
        IEnumerable<LearnResourceInfo> filteredResources = resourcesInfo.Where((LearnResourceInfo resource) => { return resource.Type == LearnResourceType.Documentation; });
        PopulateGrid(_documentationGrid.gameObject, filteredResources.ToArray(), _documentationItems);

        filteredResources = resourcesInfo.Where((LearnResourceInfo resource) => { return resource.Type == LearnResourceType.Tutorial; });
        PopulateGrid(_tutorialGrid.gameObject, filteredResources.ToArray(), _tutorialItems);

        ConfigGrids();
    }
    public void OnFailedToRetrieveFeed()
    {
        _documentationConnectionLabel.GetComponent<UILocalize>().SetKey("$MM_WelcomeWindow_LEARN_NOCONNECTION");
        _tutorialConnectionLabel.GetComponent<UILocalize>().SetKey("$MM_WelcomeWindow_LEARN_NOCONNECTION");
    }
    public override void UpdateContents()
    {
        base.UpdateContents();
        ConfigGrids();
    }
    public override void OnScreenResize()
    {
        base.OnScreenResize();
        ConfigGrids();
    }

    public void ConfigGrids()
    {
        if (!_resourcesLoaded)
        {
            return;
        }

        int containersWidth = Screen.width - _contentsWidthDifference;

        // The column count is the floor of width over cell width, never below 1: 1000 px over 300
        // px cells gives 3 columns, and a 200 px width still gives 1.
        _documentationGrid.maxPerLine = Mathf.Max(1, Mathf.FloorToInt(containersWidth / _documentationGrid.cellWidth));
        _documentationGrid.repositionNow = true;
        // Height is rows times cell height plus the spacing: 7 items in 3 columns make 3 rows, so
        // 200 px cells give a bottom offset of -(40 + 600) = -640.
        _documentationContainer.bottomAnchor.absolute = - (ContainersSpacing + Mathf.RoundToInt(_documentationGrid.cellHeight) * Mathf.CeilToInt((float)_documentationItems.Count / _documentationGrid.maxPerLine));
        _documentationContainer.UpdateAnchors();
        _tutorialContainer.UpdateAnchors();

        _tutorialGrid.maxPerLine = Mathf.Max(1, Mathf.FloorToInt(containersWidth / _tutorialGrid.cellWidth));
        _tutorialGrid.repositionNow = true;
        int preTutorialContainerHeight = 0;
        int topTutorialContainerMin = 20;
        int spaceBetweenContainers = 10;
        int nTutorialLines = Mathf.Max(1, _tutorialGrid.maxPerLine);
        // Integer ceiling division gives the row count: 5 items at 2 per line give (5 + 1) / 2 = 3
        // rows, and zero items give 0 rows.
        float tutorialHeight = preTutorialContainerHeight + (_tutorialItems.Count + _tutorialGrid.maxPerLine - 1) / nTutorialLines * _tutorialGrid.cellHeight;
        // The bottom widget sits below the tutorial rows plus fixed margins: 3 rows of 150 px put
        // its top at -(20 + 10 + 450) = -480, and its bottom 10 px lower at -490.
        _bottomWidget.topAnchor.absolute = - (int)(topTutorialContainerMin + spaceBetweenContainers + tutorialHeight);
        _bottomWidget.bottomAnchor.absolute = _bottomWidget.topAnchor.absolute - spaceBetweenContainers;
        _bottomWidget.UpdateAnchors();
    }

    private void PopulateGrid(GameObject gridGO, LearnResourceInfo[] resources, List<WMLearnItemNG> currentItemList)
    {
        // Earlier cards are destroyed before the list is cleared, so a repeated feed does not
        // duplicate them.
        foreach (WMLearnItemNG item in currentItemList)
        {
            Destroy(item.gameObject);
        }
        currentItemList.Clear();

        for (int i = 0; i < resources.Length; i++)
        {
            WMLearnItemNG item = NGUITools.AddChild(gridGO, gridItemPrefab).GetComponent<WMLearnItemNG>();

            // The click handler is bound by method name, and the card itself is passed as the
            // argument to LearnItemClicked.
            EventDelegate ed = new EventDelegate(this, "LearnItemClicked");
            ed.parameters[0].obj = item;
            ed.parameters[0].field = "this";

            item.GetComponent<UIButton>().onClick.Add(ed);
            item.Initialize(resources[i]);
            // The image coroutine runs on the welcome window, so SetContext must have set the
            // context before any grid is populated.
            _context.StartCoroutine(item.LoadImage(resources[i].ImageUri));

            // add the MouseScrollUI component in runtime in the grid item widget to be able to use mouse scroll without drag the scroll
            item.gameObject.AddComponent<MouseScrollUI>().scrollView = scrollView;

            currentItemList.Add(item);
        }
    }

    public void LearnItemClicked(WMLearnItemNG item)
    {
        // Adding the GUID to the notification manager makes UpdateNeedsAttention turn the card's
        // badge off, and the sidebar refresh then rechecks both grids.
        item.GetComponent<AnimateOnHoverNG>().Reset();
        Application.OpenURL(item.Uri);
        _notificationManager.Add(item.Guid);
        item.UpdateNeedsAttention();
        _context.UpdateUIWelcomeNeedsAttention();
    }
    public bool NeedsAttention
    {
        get
        {
            // True as soon as any card in either grid still needs attention; false when both grids
            // are empty.
            for (int i = 0, n = _documentationItems.Count; i < n; i++)
            {
                if (_documentationItems[i].NeedsAttention)
                {
                    return true;
                }
            }
            for (int i = 0, n = _tutorialItems.Count; i < n; i++)
            {
                if (_tutorialItems[i].NeedsAttention)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool ResourcesLoaded
    {
        get
        {
            return _resourcesLoaded;
        }
    }
}
