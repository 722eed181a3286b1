/*
 * Shows the prefabs that can be placed as items in an NGUI grid, filtered by search words and a
 * component-type dropdown, and starts a placement once a pressed item is dragged off the UI. Awake
 * finds child widgets by fixed paths, fills the dropdown with one entry per ComponentType name,
 * and subscribes to the grid and resize events that OnDestroy removes. PopulateGrid keeps
 * _itemDic, keyed by prefab name, in step with the current filter. The panel is shown only while
 * both IsActive and the visible flag hold. Show rebuilds the grid before fading in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FactoryIO.Scripting;
using UnityEngine;

public class PalettePanelNG : MonoBehaviour
{
	public GameObject itemPrefab;

	private UIProxy _uiProxy;

	private GameObject _background;
	private UIGrid _grid;
	private UIInput _searchInput;
	private UIPopupList _componentTypeDD;
	private UILabel _selectedItemLabel;
	private UIScrollView _gridScrollView;

	private TweenAlpha _showTween;
	private TweenAlpha _hideTween;

	private Dictionary<string, GameObject> _itemDic;

	private string _searchText;

	private ComponentType _currentComponentType;

	private string _prefabName;

	private bool _itemWasPressed;
	private Vector3 _initialMousePosition;

	private List<int> _componentTypeIndexList;

    private bool _isActive = true;
	
	private bool _isVisible;

	public bool IsVisible
	{
		get
		{
			if (_background == null || _background.gameObject == null)
			{
				return false;
			}
			// Counts as hidden while the hide tween is running, so calling Show during a fade-out
			// turns the panel back on and replays the show tween.
			return _background.gameObject.activeSelf && !_hideTween.enabled;
		}
		set
		{
			_isVisible = value;
			UpdateVisibility();
		}
	}

	public bool IsActive
	{
		get => _isActive;
		set
		{
			_isActive = value;
			UpdateVisibility();
		}
	}

	private int _cachedBottomAnchorAbs;
	
	private void Awake()
	{
		_uiProxy = new UIProxy(GameObject.FindWithTag("Scripting").GetComponent<UI>());

		_background = transform.Find("Background").gameObject;
		_grid = _background.transform.Find("GridView").Find("Grid").GetComponent<UIGrid>();
		_searchInput = _background.transform.Find("SearchInput").GetComponent<UIInput>();
		_componentTypeDD = _background.transform.Find("DDPanel").Find("ComponentTypeDD").GetComponent<UIPopupList>();
		_selectedItemLabel = _background.transform.Find("SelectedItemLabel").GetComponent<UILabel>();
		_gridScrollView = _background.transform.Find("GridView").GetComponent<UIScrollView>();

		var tweens = _background.GetComponents<TweenAlpha>();
		// Relies on the show tween being the first TweenAlpha on the background and the hide tween
		// the second.
		_showTween = tweens[0];
		_hideTween = tweens[1];

		_itemDic = new Dictionary<string, GameObject>();

		_componentTypeIndexList = new List<int>();
		
		_currentComponentType = ComponentType.All;
		
		_componentTypeDD.items.Clear();
		foreach (var key in Enum.GetNames(typeof(ComponentType)))
		{
			_componentTypeDD.items.Add("$C_TYPE_" + key);
			// Kept at the same index as the label added above, so a dropdown index maps straight
			// to its enum value.
			_componentTypeIndexList.Add((int) Enum.Parse(typeof(ComponentType), key));
		}

		_grid.onReposition += OnGridReposition;
		UICamera.onScreenResize += OnScreenResize;

		_cachedBottomAnchorAbs = _background.GetComponent<UIWidget>().bottomAnchor.absolute;
		OnScreenResize();

		EventDelegate.Add(_componentTypeDD.onChange, ComponentTypeChanged);
	}

	private void Update()
	{
		if (cInput.GetMouseButtonUp(0))
		{
			_itemWasPressed = false;
		}

		if (_itemWasPressed && !CursorManager.IsHoveringUI)
		{
			PlaceItem();
		}
        
		// Runs every frame, so the dropdown always reflects _currentComponentType.
		_componentTypeDD.SelectedIndex = _componentTypeIndexList.IndexOf((int) _currentComponentType);
	}

	private void OnDestroy()
	{
        if (_grid)
        {
            _grid.onReposition -= OnGridReposition;
        }
		UICamera.onScreenResize -= OnScreenResize;
		
		EventDelegate.Remove(_componentTypeDD.onChange, ComponentTypeChanged);
	}

	private void OnScreenResize()
	{
		var widget = _background.GetComponent<UIWidget>();
		// On an odd screen height the bottom anchor moves down one pixel. For a height of 1081,
		// the anchor becomes the cached value minus 1.
		widget.bottomAnchor.absolute = _cachedBottomAnchorAbs + (Screen.height % 2 == 0 ? 0 : -1);
		widget.UpdateAnchors();
	}

	private void PopulateGrid()
	{
		// Keys still left here after the loop belong to items that no longer match, and they are
		// destroyed below.
		var currentItemsDic = new List<string>(_itemDic.Keys);

		var prefabsList = _uiProxy.get_edit_prefab_list();

		var splitSearchText = string.IsNullOrEmpty(_searchText)
			? new string[] { }
			: _searchText.Split(' ');

		for (int i = 0; i < prefabsList.Count; i++)
		{
			var gameObject = prefabsList[i];
			var item = gameObject.GetComponent<ComponentIO>();

			var name = Localization.Get(item.nameKey).ToLower();
			// With no search text the array is empty and All returns true, so every name passes.
			// Otherwise each word must appear in the lowercased localized name.
			if (splitSearchText.All(name.Contains) && IntersectComponentTypes(item.ComponentType, _currentComponentType))
			{
				if (!_itemDic.ContainsKey(gameObject.name))
				{
					var go = NGUITools.AddChild(_grid.gameObject, itemPrefab);
					go.name = "palletItem" + i.ToString("0000");
					go.GetComponent<PaletteItemNG>().SetItem(item, gameObject);

					var button = go.GetComponent<UIButton>();
					button.onHover.Add(new EventDelegate(this, "ItemHovered"));
					button.onPress.Add(new EventDelegate(this, "ItemPressed"));

					go.GetComponent<MouseScrollUI>().scrollView = _gridScrollView;

					_itemDic.Add(gameObject.name, go);
				}

				currentItemsDic.Remove(gameObject.name);
			}
		}

		for (int i = 0; i < currentItemsDic.Count; i++)
		{
			// Destroys both the grid child and its dictionary entry, so the next pass can create
			// the item again.
			Destroy(_itemDic[currentItemsDic[i]]);
			_itemDic.Remove(currentItemsDic[i]);
		}

		// Asks the grid to lay itself out again, which raises onReposition and resets the scroll
		// view.
		_grid.repositionNow = true;
	}

	private void OnGridReposition()
	{
		_gridScrollView.ResetPosition();
		_gridScrollView.ForceScrollBarsAlphaUpdate = true;
	}

	private bool IntersectComponentTypes(ComponentType a, ComponentType b)
	{
		// True only when a has every flag set in b. If b has no flags set, every type passes.
		return (a & b) == b;
		
	}
	
	private void UpdateVisibility()
	{
		if (_isActive && _isVisible)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	public void Show()
	{
		PopulateGrid();
		
		if (IsVisible)
		{
			return;
		}

		_background.SetActive(true);

		_hideTween.enabled = false;
		
		_showTween.ResetToBeginning();
		_showTween.PlayForward();
	}

	public void Hide()
	{
		// Does nothing if the background is already inactive. Otherwise only the fade-out runs and
		// the object stays active.
		if (!_background.activeSelf)
		{
			return;
		}

		_hideTween.ResetToBeginning();
		_hideTween.PlayForward();
	}

	public void SetDeactive()
	{
		_background.SetActive(false);
	}

	public void ItemHovered()
	{
		_selectedItemLabel.text = UIButton.current.isHover
			? Localization.Get(UIButton.current.GetComponent<PaletteItemNG>().ItemName)
			: String.Empty;
	}

	public void ItemPressed()
	{
		if (UIButton.current.isPressed)
		{
			_prefabName = UIButton.current.GetComponent<PaletteItemNG>().PrefabName;
			_itemWasPressed = true;
			
			var height = 0f;
			if (!UIButton.current.GetComponent<PaletteItemNG>().Floored)
			{
				var cameraTarget = _uiProxy.get_camera_target();
				const float gridSize = 0.125f;
				// Snaps the camera height to a 0.125 step, rounding up only within a quarter step
				// of the next one. For y = 0.3: (0.3 + 0.03125) / 0.125 = 2.65, which floors to 2,
				// giving a height of 0.25.
				float heightMod = ((cameraTarget.y + gridSize * 0.5f * 0.5f) / gridSize);
				int gridHeight = Mathf.FloorToInt(heightMod);
				height = gridSize * gridHeight;
			}

			_uiProxy.add_clear_selection_command();
			_uiProxy.show_edit_grid(height);
		}
		else if (_itemWasPressed)
		{
			// On release, the edit grid is hidden only while a press is still pending, meaning no
			// place command has been sent yet.
			_uiProxy.hide_edit_grid();
		}
	}

	public void SearchInputChange()
	{
		_searchText = _searchInput.value.Trim().ToLower();
		PopulateGrid();
	}

	private void PlaceItem()
	{
		_uiProxy.add_edit_place_command(_prefabName);
		// Clears the flag so that one press leads to only one place command.
		_itemWasPressed = false;
	}

	private void ComponentTypeChanged()
	{
		// Clamped so that an index of -1 or one past the end still maps to a valid type.
		var i = Mathf.Clamp(_componentTypeDD.SelectedIndex, 0, _componentTypeIndexList.Count - 1);
		_currentComponentType = (ComponentType) _componentTypeIndexList[i];
		_searchInput.value = string.Empty;
		PopulateGrid();
	}
}
