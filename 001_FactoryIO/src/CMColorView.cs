using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The context menu's colour choice: one swatch per colour the selected parts share; a click changes the colour of
/// all of them through a command.
/// </summary>
public class CMColorView : MonoBehaviour
{
    public GameObject itemPrefab;

    private readonly List<GameObject> _items = new List<GameObject>();
    private UIGrid _grid;
    private ComponentIO[] _components;

    private void Awake()
    {
        _grid = GetComponentInChildren<UIGrid>(true);
    }

    public void Show(IReadOnlyList<ComponentIO> components)
    {
        _components = components.ToArray();
        IReadOnlyList<ColorDefinition> colors = _components[0].ColorChoice.Colors;

        foreach (GameObject item in _items)
        {
            item.transform.parent = null;
            Destroy(item);
        }
        _items.Clear();

        for (int i = 0; i < colors.Count; i++)
        {
            GameObject item = NGUITools.AddChild(_grid.gameObject, itemPrefab);
            item.GetComponentInChildren<UISprite>(true).color = colors[i].Primary;
            int colorIndex = i;
            EventDelegate.Add(item.GetComponent<UIButton>().onClick, () => ColorClicked(colorIndex));
            _items.Add(item);
        }

        _grid.repositionNow = true;
        NGUITools.SetActive(gameObject, true);
    }

    private void ColorClicked(int colorIndex)
    {
        Context.UI.AddChangeColorCommand(_components, colorIndex);
    }

    public void Hide()
    {
        HideSecondaryViews();
        NGUITools.SetActive(gameObject, false);
    }

    public void HideSecondaryViews()
    {
    }

    public ContextMenuNG Context { get; set; }
}
