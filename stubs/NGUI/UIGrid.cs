// Stand-in for NGUI's UIGrid: places its active children in rows of maxPerLine cells (one row when 0), in
// sibling order, when repositionNow is set, then raises onReposition.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public delegate void OnReposition();

    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool repositionNow;

    [System.NonSerialized] public OnReposition onReposition;

    void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        Reposition();
    }

    void Reposition()
    {
        var children = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf) children.Add(child);
        }
        for (int i = 0; i < children.Count; i++)
        {
            int x = maxPerLine > 0 ? i % maxPerLine : i;
            int y = maxPerLine > 0 ? i / maxPerLine : 0;
            Vector3 position = children[i].localPosition;
            children[i].localPosition = new Vector3(x * cellWidth, -y * cellHeight, position.z);
        }
        onReposition?.Invoke();
    }
}
