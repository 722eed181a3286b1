/*
 * A list row for one saved camera position, tied to its panel by Initialize. Double-click asks the
 * panel to apply the position unless the row is disabled or its name is being edited. EditClicked
 * opens name editing, and OnInputNameSubmit closes it and writes the new name back into the
 * CameraPosition.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class CameraPositionItem : MonoBehaviour {
  private CameraPositionPanel _panel;
  private UIButton _button;
  private UILabel _nameLabel;
  private UIInput _nameInput;
  private UISprite _icon;

  private void Awake() {
    _button = GetComponent<UIButton>();
    _nameLabel = transform.Find("NameInput").GetComponent<UILabel>();
    _nameInput = transform.Find("NameInput").GetComponent<UIInput>();
    _icon = transform.Find("Icon").GetComponent<UISprite>();
    // Whether the input's collider is enabled serves as the editing flag that OnDoubleClick reads.
    _nameInput.GetComponent<Collider>().enabled = false;
  }

  private void OnDoubleClick() {
    if (_nameInput.GetComponent<Collider>().enabled) return;
    if (!_button.enabled) return;
    _panel.ItemClicked(CameraPosition);
  }

  public void Initialize(CameraPosition cameraPosition, CameraPositionPanel panel) {
    CameraPosition = cameraPosition;
    _panel = panel;
    _nameInput.value = CameraPosition.Name;

    // An unlisted camera type leaves the icon sprite unchanged.
    switch (CameraPosition.Type) {
      case FactoryIO.Scripting.CameraType.OrbitCamera:
        _icon.spriteName = "camera_orbit_icon";
        break;
      case FactoryIO.Scripting.CameraType.FlyCamera:
        _icon.spriteName = "camera_fly_icon";
        break;
      case FactoryIO.Scripting.CameraType.FPSCamera:
        _icon.spriteName = "camera_fps_icon";
        break;
    }
  }

  public void EditClicked() {
    // The caret and typed text take the label's colour, so the name looks unchanged while it is
    // edited.
    _nameInput.activeTextColor = _nameLabel.color;
    _nameInput.caretColor = _nameLabel.color;
    _nameInput.GetComponent<Collider>().enabled = true;
    _nameInput.isSelected = true;
  }

  public void RemoveClicked() {
    if (!_panel) return;
    _panel.RemoveItem(this);
  }

  public void OnInputNameSubmit() {
    _nameInput.GetComponent<Collider>().enabled = false;
    CameraPosition.Name = _nameInput.value;
  }

  public CameraPosition CameraPosition { get; private set; }
}
