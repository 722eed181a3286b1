// Stand-in for NGUI's UIRect: the base of widgets and panels, with its four anchor points kept as plain
// values (target, relative edge, pixel offset). Nothing is laid out or drawn.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public enum AnchorUpdate { OnUpdate, OnEnableProlonged }

    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }

        public void SetAnchor(Transform target, float relative, int absolute)
        {
            this.target = target;
            this.relative = relative;
            this.absolute = absolute;
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;
    public bool makePixelPerfect;

    public Transform cachedTransform => transform;

    public abstract float alpha { get; set; }

    // Anchors are kept as values; with nothing drawn there is no layout to recompute.
    public void UpdateAnchors() { }

    public void ResetAnchors() { }

    // The per-frame refresh of the layout, which callers may also run at once; there is none to run.
    public void Update() { }

    // Anchors every edge to the same edge of the target (null: no anchoring).
    public void SetAnchor(GameObject go) => SetAnchor(go != null ? go.transform : null);

    public void SetAnchor(Transform t)
    {
        leftAnchor.SetAnchor(t, 0f, 0);
        rightAnchor.SetAnchor(t, 1f, 0);
        bottomAnchor.SetAnchor(t, 0f, 0);
        topAnchor.SetAnchor(t, 1f, 0);
    }
}
