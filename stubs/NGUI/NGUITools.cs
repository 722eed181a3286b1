// Stand-in for NGUI's NGUITools: the object helpers the project calls.
using UnityEngine;

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state)
    {
        if (go) go.SetActive(state);
    }

    public static bool GetActive(GameObject go) => go && go.activeInHierarchy;

    public static bool GetActive(Behaviour mb) => mb && mb.enabled && mb.gameObject.activeInHierarchy;

    // A copy of the prefab under the parent, at the parent's origin and on its layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        if (parent != null)
        {
            Transform t = go.transform;
            t.SetParent(parent.transform, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    // Fits the box collider to the widget on the same object.
    public static void UpdateWidgetCollider(BoxCollider box)
    {
        if (box == null) return;
        UIWidget widget = box.GetComponent<UIWidget>();
        if (widget == null) return;
        box.center = Vector3.zero;
        box.size = new Vector3(widget.width, widget.height, box.size.z);
    }

    // The first active camera that draws the given layer.
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (Camera camera in Object.FindObjectsOfType<Camera>())
            if (camera.enabled && (camera.cullingMask & mask) != 0) return camera;
        return null;
    }
}
