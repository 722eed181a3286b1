/*
 * Fills a popup with two localized "order by" entries, by name and by date. It rebuilds them
 * whenever the language changes, and it unregisters that handler on destroy.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class OrderByOptionsNG : MonoBehaviour
{
    public UIPopupList popup; 
    private LocalizationProxy _localizationProxy;

    private void Awake()
    {
        // Looked up by the object name "Scripting", not by tag as in the other option tabs.
        GameObject scripting = GameObject.Find("Scripting");
        _localizationProxy = new LocalizationProxy(scripting.GetComponent<LocalizationManager>());
        _localizationProxy.register_in_language_changed(OnLanguageChanged);
        OnLocalize();
    }

    private void OnDestroy()
    {
        _localizationProxy.unregister_from_language_changed(OnLanguageChanged);
    }

    private void OnLanguageChanged(LocalizationManager sender)
    {
        OnLocalize();
    }

    private void OnLocalize()
    {
        // The selected index is saved and restored, so the current choice survives the
        // relabelling.
        var idx = popup.SelectedIndex;
        popup.items.Clear();
        popup.items.Add(Localization.Get("$MM_OpenWindow_ORDERBY") + ": " + Localization.Get("$MM_OpenWindow_ORDERBY_NAME"));
        popup.items.Add(Localization.Get("$MM_OpenWindow_ORDERBY") + ": " + Localization.Get("$MM_OpenWindow_ORDERBY_DATE"));
        popup.SelectedIndex = idx;
    }
}
