// Stand-in for NGUI's UIEventListener: passes the event system's OnPress and OnDrag messages on to plain
// delegates.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    [System.NonSerialized] public BoolDelegate onPress;
    [System.NonSerialized] public VectorDelegate onDrag;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }

    void OnPress(bool isPressed) => onPress?.Invoke(gameObject, isPressed);
    void OnDrag(Vector2 delta) => onDrag?.Invoke(gameObject, delta);
}
