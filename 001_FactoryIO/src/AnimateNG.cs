/*
 * Shows or hides a sprite and an animation. The sprite's alpha goes to 1 or 0, either instantly or
 * over a 0.15 s tween, and the animation plays forward or reversed, jumping to its end when
 * instant.
 */
using UnityEngine;

public class AnimateNG : MonoBehaviour {
  public UISprite targetSprite;
  public Animation targetAnimation;
  public bool makeItInstant;
  private bool _awake;

  protected virtual void Awake() {
    if (_awake) return;
    Animate(false, true);
    _awake = true;
  }

  protected void Animate(bool value, bool instant) {
    if (targetSprite != null) {
      // IsEnabled reads alpha > 0, so this nudge makes a fade-in count as enabled from its first
      // frame.
      if (value && targetSprite.alpha == 0f)
        targetSprite.alpha = 0.001f;
      if (instant) {
        targetSprite.alpha = value ? 1f : 0f;
      } else {
        TweenAlpha.Begin(targetSprite.gameObject, 0.15f, value ? 1f : 0f);
      }
    }

    if (targetAnimation != null) {
      var a = ActiveAnimation.Play(targetAnimation,
        value ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse);
      if (instant) a.Finish();
    }
  }

  public bool IsEnabled {
    get { return targetSprite.alpha > 0f; }
    set {
      if (IsEnabled == value) return;
      Animate(value, makeItInstant);
    }
  }
}
