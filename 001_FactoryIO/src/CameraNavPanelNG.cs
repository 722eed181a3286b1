/*
 * Turns press-and-hold camera buttons into continuous camera motion. Each Pressed handler stores
 * the matching CameraProxy action on press or clears it on release, and Update invokes the stored
 * action every frame while it is set. Only one action is held at a time, so a new press replaces
 * the previous one and any release clears whatever is held. IsVisible shows or hides the
 * Background child.
 */
using System;
using FactoryIO.Scripting;
using UnityEngine;

public class CameraNavPanelNG : MonoBehaviour {
  private CameraProxy _cameraProxy;
  private GameObject _background;
  private Action _buttonPressed;
  
  private void Awake() {
    // Needs an object tagged Scripting with a CameraManager and a child named Background, or Awake
    // fails with a null reference.
    _cameraProxy = new CameraProxy(GameObject.FindWithTag("Scripting").GetComponent<CameraManager>());
    _background = transform.Find("Background").gameObject;
  }

  private void Update() {
    _buttonPressed?.Invoke();
  }

  public void WheelUpPressed(bool isPressed) {
    _buttonPressed = isPressed ? _cameraProxy.wheel_up : (Action)null;
  }

  public void WheelDownPressed(bool isPressed) {
    _buttonPressed = isPressed ? _cameraProxy.wheel_down : (Action)null;
  }

  public void RotateUpPressed(bool isPressed) {
    _buttonPressed = isPressed ? _cameraProxy.rotate_up : (Action)null;
  }
  
  public void RotateDownPressed(bool isPressed) {
    _buttonPressed = isPressed ? _cameraProxy.rotate_down : (Action)null;
  }

  public void RotateLeftPressed(bool isPressed) {
    _buttonPressed = isPressed ? _cameraProxy.rotate_left : (Action)null;
  }
  
  public void RotateRightPressed(bool isPressed) {
    _buttonPressed = isPressed ? _cameraProxy.rotate_right : (Action)null;
  }

  public void MoveUpPressed(bool isPressed) {
    _buttonPressed = isPressed ? _cameraProxy.move_up : (Action)null;
  }

  public void MoveDownPressed(bool isPressed) {
    _buttonPressed = isPressed ? _cameraProxy.move_down : (Action)null;
  }

  public void MoveLeftPressed(bool isPressed) {
    _buttonPressed = isPressed ? _cameraProxy.move_left : (Action)null;
  }

  public void MoveRightPressed(bool isPressed) {
    _buttonPressed = isPressed ? _cameraProxy.move_right : (Action)null;
  }

  public bool IsVisible {
    get { return _background.activeSelf; }
    set { NGUITools.SetActive(_background, value); }
  }
}
