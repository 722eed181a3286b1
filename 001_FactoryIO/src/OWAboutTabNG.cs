/*
 * Fills the About tab each time it is enabled: the title is the localized about text formatted
 * with the app version, and the system label shows the app's system information.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class OWAboutTabNG : ContentWindowNG
{
    protected override void OnEnable()
    {
        base.OnEnable();
        
        AppProxy appProxy = new AppProxy(GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.App>());
        
        UILabel titleLabel = transform.Find("TitleLabel").GetComponent<UILabel>();
        UILabel systemLabel = transform.Find("SystemLabel").GetComponent<UILabel>();

        titleLabel.text = string.Format(Localization.Get("$MM_OptionsWindow_ABOUT_TITLE"), appProxy.version);
        
        systemLabel.text = appProxy.get_system_info();
    }
}
