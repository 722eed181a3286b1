/*
 * Runs the show animation on hover and the hide animation on hover exit, ignoring hover while the
 * application is unfocused.
 */
using UnityEngine;

public class AnimateOnHoverNG : AnimateNG {
  private bool hasFocus = true;

  private void OnApplicationFocus(bool val) {
    hasFocus = val;
  }

  private void OnHover(bool value) {
    if (!hasFocus) return;
    Animate(value, makeItInstant);
  }

  public void Reset() {
    Animate(false, false);
  }
}
