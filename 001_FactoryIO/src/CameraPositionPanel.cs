using FactoryIO.Scripting;
using UnityEngine;

/// <summary>
/// The list of the camera manager's saved viewpoints: one item per position, rebuilt (while the list shows) whenever
/// the positions change; double-clicking an item goes to that viewpoint and its remove button drops it.
/// </summary>
public class CameraPositionPanel : MonoBehaviour {
  public GameObject itemPrefab;

  private CameraManager _cameraManager;
  private GameObject _background;
  private UIGrid _grid;
  private bool _itemsOutdated = true;

  private void Awake() {
    _cameraManager = GameObject.FindWithTag("Scripting").GetComponent<CameraManager>();
    _background = transform.Find("Background").gameObject;
    _grid = GetComponentInChildren<UIGrid>(true);
    _cameraManager.CameraPositionChanged += OnCameraPositionChanged;
  }

  private void OnDestroy() {
    if (_cameraManager) _cameraManager.CameraPositionChanged -= OnCameraPositionChanged;
  }

  private void Update() {
    if (!_itemsOutdated || !_grid.gameObject.activeInHierarchy) return;
    _itemsOutdated = false;

    foreach (CameraPositionItem item in _grid.GetComponentsInChildren<CameraPositionItem>(true)) {
      item.transform.parent = null;
      Destroy(item.gameObject);
    }

    foreach (CameraPosition position in _cameraManager.CameraPositions) {
      NGUITools.AddChild(_grid.gameObject, itemPrefab).GetComponent<CameraPositionItem>().Initialize(position, this);
    }

    _grid.repositionNow = true;
  }

  private void OnCameraPositionChanged(CameraManager sender) {
    _itemsOutdated = true;
  }

  public void ItemClicked(CameraPosition position) {
    _cameraManager.LoadPosition(position);
  }

  public void RemoveItem(CameraPositionItem item) {
    _cameraManager.RemovePosition(item.CameraPosition);
  }

  public bool IsVisible {
    get { return _background.activeSelf; }
    set { NGUITools.SetActive(_background, value); }
  }
}
