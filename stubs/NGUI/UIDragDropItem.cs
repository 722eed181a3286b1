// Stand-in for NGUI's UIDragDropItem (with ClonedGO, added by the project's own copy): when the event
// system's OnDragStart message reaches an item set to clone on drag, a copy is made beside it and kept in
// ClonedGO for the other components of the item to take over.
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
    public bool cloneOnDrag;

    public GameObject ClonedGO { get; private set; }

    void OnDragStart()
    {
        if (!cloneOnDrag || !enabled) return;
        Transform parent = transform.parent;
        ClonedGO = parent != null ? NGUITools.AddChild(parent.gameObject, gameObject) : Instantiate(gameObject);
        ClonedGO.transform.position = transform.position;
        ClonedGO.GetComponent<UIDragDropItem>().cloneOnDrag = false;
    }
}
