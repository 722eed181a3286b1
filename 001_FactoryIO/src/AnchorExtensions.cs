/*
 * Places a widget beside a target transform by setting its four edge anchors, each a fraction of
 * the target's span (0 for the left or bottom edge, 1 for the right or top) plus a pixel offset,
 * with the widget's current width or height fixing the far edge.
 */
using UnityEngine;

public static class AnchorExtensions {
  public static void SetAnchor(UIRect.AnchorPoint anchor, Transform target, float relative, int absolute) {
    anchor.target = target;
    anchor.relative = relative;
    anchor.absolute = absolute;
  }

  public static void AnchorLeftOf(this UIWidget w, Transform t, int pad) {
    // With pad 4 and width 100, the left edge sits 104 pixels and the right edge 4 pixels left of
    // the target's left edge.
    SetAnchor(w.leftAnchor, t, 0f, -pad - w.width);
    SetAnchor(w.rightAnchor, t, 0f, -pad);
    SetAnchor(w.topAnchor, t, 1f, 0);
    SetAnchor(w.bottomAnchor, t, 0f, 0);
  }

  public static void AnchorRightOf(this UIWidget w, Transform t, int pad) {
    SetAnchor(w.leftAnchor, t, 1f, pad);
    SetAnchor(w.rightAnchor, t, 1f, pad + w.width);
    SetAnchor(w.topAnchor, t, 1f, 0);
    SetAnchor(w.bottomAnchor, t, 0f, 0);
  }

  public static void AnchorBelow(this UIWidget w, Transform t, int pad) {
    SetAnchor(w.leftAnchor, t, 0f, 0);
    SetAnchor(w.rightAnchor, t, 1f, 0);
    // The top edge hangs pad pixels below the target's bottom edge, and the width stretches to
    // match the target.
    SetAnchor(w.topAnchor, t, 0f, -pad);
    SetAnchor(w.bottomAnchor, t, 0f, -pad - w.height);
  }

  public static void AnchorAbove(this UIWidget w, Transform t, int pad) {
    SetAnchor(w.leftAnchor, t, 0f, 0);
    SetAnchor(w.rightAnchor, t, 1f, 0);
    SetAnchor(w.topAnchor, t, 1f, pad + w.height);
    SetAnchor(w.bottomAnchor, t, 1f, pad);
  }

}
