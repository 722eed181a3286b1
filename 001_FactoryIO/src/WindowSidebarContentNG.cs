/*
 * Base for windows with a sidebar of tabs and one pane per tab. Selecting a tab hides the previous
 * pane, shows the pane at the same index in contents, and points the shared mouse-scroll helper at
 * it. Screen resizes are forwarded only to the pane currently shown.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class WindowSidebarContentNG : WindowBaseNG
{
    public bool dontShowFirstContentOnOpen;
    public ContentWindowNG[] contents;
    public MouseScrollUI contentsMouseScroll;
    protected RadioGroupNG sidebarRadioGroup;
    protected ContentWindowNG currentContents;

    public GameObject Sidebar
    {
        get;
        protected set;
    }

    protected override void Awake()
    {
        base.Awake();

        Sidebar = background.transform.Find("Sidebar").gameObject;
        sidebarRadioGroup = Sidebar.GetComponent<RadioGroupNG>();
        sidebarRadioGroup.OnSelectedIndexChanged += OnSidebarRGIndexChanged;
        UIScrollView sidebarScrollView = Sidebar.transform.Find("TabsGridPanel").GetComponent<UIScrollView>();

        // add the MouseScrollUI component in runtime in sidebar items to be able to use mouse scroll without drag the scroll
        for (int i = 0; i < sidebarRadioGroup.items.Count; i++)
        {
            // Every sidebar item must already carry a MouseScrollUI component; each one is pointed
            // at the sidebar's scroll view.
            sidebarRadioGroup.items[i].GetComponent<MouseScrollUI>().scrollView = sidebarScrollView;
        }

        UICamera.onScreenResize += OnScreenResize;
    }
    protected virtual void OnDestroy()
    {
        // The radio group may be missing if Awake never ran or the group was destroyed, so
        // unsubscribing is guarded.
        if (sidebarRadioGroup)
        {
            sidebarRadioGroup.OnSelectedIndexChanged -= OnSidebarRGIndexChanged;
        }
        UICamera.onScreenResize -= OnScreenResize;
    }
    public override void Show()
    {
        base.Show();

        for (int i = 0; i < contents.Length; i++)
        {
            if (contents[i])
            {
                contents[i].OnContextWindowShow();
            }
        }

        // Unless this flag is set, showing the window always reselects the first tab.
        if (!dontShowFirstContentOnOpen)
        {
            OpenContent(0);
        }
    }

    public void OpenContent(int contentIndex)
    {
        // Only the selection changes here; the pane switch follows in OnSidebarRGIndexChanged,
        // which Awake subscribed.
        sidebarRadioGroup.SelectedIndex = contentIndex;
    }

    protected virtual void UpdateContents(int contentIndex)
    {
        if (currentContents)
        {
            currentContents.gameObject.SetActive(false);
        }

        // A negative index leaves no pane shown; a null slot also leaves none, since the previous
        // pane is already hidden.
        if (contentIndex < 0)
        {
            currentContents = null;
            return;
        }

        currentContents = contents[contentIndex];
        if (!currentContents)
        {
            return;
        }

        currentContents.gameObject.SetActive(true);
        contentsMouseScroll.scrollView = currentContents.scrollView;
    }

    //Sidebar RadioGroup Callback
    protected virtual void OnSidebarRGIndexChanged(int index)
    {
        UpdateContents(index);
    }

    //UICamera Callback
    private void OnScreenResize()
    {
        // Only the visible pane reacts to a resize.
        if (currentContents)
        {
            currentContents.OnScreenResize();
        }
    }
}
