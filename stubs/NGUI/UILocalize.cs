// Stand-in for NGUI's UILocalize (with SetKey, added by the project's own copy): shows the localized text
// of its key on the label of the same object when enabled and when the key changes.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    public string key;

    public void SetKey(string newKey)
    {
        key = newKey;
        Apply();
    }

    void OnEnable()
    {
        Apply();
    }

    void Apply()
    {
        if (string.IsNullOrEmpty(key)) return;
        UILabel label = GetComponent<UILabel>();
        if (label != null) label.text = Localization.Get(key);
    }
}
