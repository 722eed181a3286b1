/*
 * Keeps a child group of Tag3D objects readable from the camera. Each Update shows the group only
 * within 40 units of the camera. When the camera moves to the other side of the anchor's forward
 * axis, it turns the group 180° about Y and flips non-centred tags between left and right
 * alignment. Awake leaves both the group and the component disabled, so Tags must be assigned
 * before the component is enabled.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

public class Tag3DAnchor : MonoBehaviour {
  private enum Side {
    None,
    Front,
    Back
  }

  /// <summary>
  /// Squared so it compares directly with sqrMagnitude.
  /// </summary>
  private const float ActiveDistanceSqr = 40.0f * 40.0f;
  
  public Tag3D tagPrefab;
  public Vector2 tagPadding = new Vector2(0f, 0.1f);
  
  private Transform _transform, _groupTransform, _cameraTransform;
  private GameObject _groupGO;
  private bool _groupActive = true;
  private Side _side;

  private void Awake() {
    _transform = transform;
    _groupGO = new GameObject("Tags");
    _groupGO.SetActive(false); // Only makes sense to activate at runtime.
    _groupTransform = _groupGO.transform;
    _groupTransform.SetParent(_transform);
    _groupTransform.localPosition = Vector3.zero;
    _groupTransform.localRotation = Quaternion.identity;
    _groupTransform.localScale = Vector3.one;
    _cameraTransform = Camera.main.transform;

    // Properties.
    GroupActive = false;
    enabled = false; // Conserve perf. until ready.
  }

  public void Clear() {
    // Forgetting the side makes the next Update reapply the rotation and alignment.
    _side = Side.None;
  }

  public void Update() {
    var relativePos = _cameraTransform.position - _transform.position;
    var distanceSqr = relativePos.sqrMagnitude;
    GroupActive = distanceSqr < ActiveDistanceSqr;
    if (!GroupActive) return;
    
    var sideDot = Vector3.Dot(relativePos, _transform.forward);
    // A positive dot product means the camera sits on the forward side, which is treated as Back.
    var isBack = sideDot > 0;

    // Select side.
    var side = (Side)(isBack ? 2 : 1);
    if (side == _side) return;
    _side = side;
    var flippedRotation = isBack ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity;
    if (_groupTransform.transform.localRotation != flippedRotation) {
      _groupTransform.transform.localRotation = flippedRotation;
    }
    
    // Switch to opposite align.
    for (int i = 0, iLen = Tags.Count; i < iLen; i++) {
      if (Tags[i].Align == TextAlignmentOptions.Center) continue;
      Tags[i].Align = isBack ? TextAlignmentOptions.Right : TextAlignmentOptions.Left;
    }
  }

  // Properties.

  public Transform GroupTransform => _groupTransform;

  public List<Tag3D> Tags { get; set; }

  private bool GroupActive {
    get => _groupActive;
    set {
      if (value == _groupActive) return;
      _groupActive = value;
      _groupGO.SetActive(_groupActive);
      // Resetting the side makes the orientation reapply once the group reappears.
      _side = Side.None;
    }
  }
}
