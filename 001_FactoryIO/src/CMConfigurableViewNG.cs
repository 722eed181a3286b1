using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the context menu's flyout lists: builds one item per label from a prefab into its grid (the subclass
/// configures each new item and unconfigures each dropped one) and shows itself beside the button it belongs to,
/// kept on screen.
/// </summary>
public abstract class CMConfigurableViewNG : MonoBehaviour
{
    private readonly List<GameObject> _items = new List<GameObject>();
    private UIGrid _grid;

    protected virtual void Awake()
    {
        _grid = GetComponentInChildren<UIGrid>(true);
    }

    protected void BuildItems(string[] labels, GameObject prefab)
    {
        foreach (GameObject item in _items)
        {
            UnConfigItem(item);
            if (item)
            {
                item.transform.parent = null;
                Destroy(item);
            }
        }
        _items.Clear();

        for (int i = 0; i < labels.Length; i++)
        {
            GameObject item = NGUITools.AddChild(_grid.gameObject, prefab);
            item.GetComponentInChildren<UILabel>(true).text = Localization.Get(labels[i]);
            _items.Add(item);
            ConfigItem(item, i);
        }

        _grid.repositionNow = true;
    }

    protected abstract void ConfigItem(GameObject item, int index);

    protected virtual void UnConfigItem(GameObject item)
    {
    }

    public void Show(Vector3 topOrigin, Vector3 bottomOrigin, Bounds parentBounds)
    {
        NGUITools.SetActive(gameObject, true);
        Vector3 pos = ContextMenuHelper.CalculateThePointToShow(topOrigin, bottomOrigin, NGUIMath.CalculateAbsoluteWidgetBounds(transform), parentBounds);
        transform.position = pos;
        transform.localPosition = NGUIMath.MakeVector3PixelPerfect(transform.localPosition);
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }
}
