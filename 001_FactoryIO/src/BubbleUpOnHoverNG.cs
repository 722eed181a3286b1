/*
 * Forwards hover events to a parent GameObject, the transform's parent by default, through
 * SendMessage; inactive parents are skipped and a missing receiver is tolerated.
 */
using UnityEngine;

public class BubbleUpOnHoverNG : MonoBehaviour {
  public GameObject parent;
  
  private void Awake() {
    if (parent == null) parent = transform.parent.gameObject;
  }

  private void OnHover(bool value) {
    Notify(parent, "OnHover", value);
  }
  
  private void Notify(GameObject go, string funcName, object obj) {
    if (NGUITools.GetActive(go))
      go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
  }
}
