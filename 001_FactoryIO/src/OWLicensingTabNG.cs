/*
 * Runs the licensing panel. It subscribes to six events of the License component on the object
 * tagged "Scripting". For each state event it shows or hides the current, trial, activate,
 * deactivate and proxy containers, re-chains their anchors and re-lays out the scroll view. Button
 * handlers call License's Checkout, Activate, ActivateTrial and Deactivate from async void
 * methods, and the resulting state comes back through those events. A working event starts a
 * repeating dot animation on the description label, which the activate, trial, deactivate and
 * license events cancel. Deactivation first goes through a confirmation window, and message events
 * open an acknowledge window.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using FactoryIO.Scripting;
using UnityEngine;

public class OWLicensingTabNG : ContentWindowNG
{
    #region Constants
    /// <summary>
    /// Method name used by InvokeRepeating, IsInvoking and CancelInvoke; renaming AnimateWorking
    /// requires changing this string.
    /// </summary>
    private const string AnimateWorkingMethod   = "AnimateWorking";
    private const string SearchingForLicenses   = "Searching for licenses";
    private const string Activating             = "Activating";
    private const string Deactivating           = "Deactivating";
    #endregion

    #region PrivateVars
    private License license;
    private AcknowledgeWindowNG acknowledgeWindow;
    private ConfirmationWindowNG confirmationWindow;

    private GameObject currentContainer, activateContainer, deactivateContainer, proxyContainer, trialContainer;
    private UIWidget bottomWidget;

    private UILabel currentDescriptionLabel;
    private UIButton currentButton;    
    private UIButton activateButton;
    private UIButton deactivateButton;
    private UIInput activateInput;
    private UIToggle useProxyCB;
    private UIInput proxyServerInput;
    private UIInput proxyPortInput;
    private UIInput proxyUserInput;
    private UIInput proxyPasswordInput;


    /// <summary>
    /// Plain working message that AnimateWorking restores after its dots.
    /// </summary>
    private string animatedText = string.Empty;
    /// <summary>
    /// Seconds between animation ticks.
    /// </summary>
    private float waitingAnimationTime = 0.5f;
    /// <summary>
    /// Number of dots shown before the label resets.
    /// </summary>
    private int waitingAnimationLimit = 3;
    private int waitingAnimationCounter = 0;
    #endregion

    #region Methods
    protected override void Awake()
    {
        base.Awake();

        license                     = GameObject.FindWithTag("Scripting").GetComponent<License>();
        acknowledgeWindow           = UnityEngine.GameObject.Find("AcknowledgeWindow").GetComponent<AcknowledgeWindowNG>();
        confirmationWindow          = UnityEngine.GameObject.Find("ConfirmationWindow").GetComponent<ConfirmationWindowNG>();
        currentContainer            = this.transform.Find("CurrentContainer").gameObject;
        activateContainer           = this.transform.Find("ActivateContainer").gameObject;
        deactivateContainer         = this.transform.Find("DeactivateContainer").gameObject;
        proxyContainer              = this.transform.Find("ProxyConfigContainer").gameObject;
        trialContainer              = this.transform.Find("TrialContainer").gameObject;
        bottomWidget                = this.transform.Find("BottomWidget").GetComponent<UIWidget>();
        currentDescriptionLabel     = currentContainer.transform.Find("CurrentDescriptionLabel").GetComponent<UILabel>();
        currentButton               = currentContainer.transform.Find("CurrentButton").GetComponent<UIButton>();
        activateButton              = activateContainer.transform.Find("ActivateButton").GetComponent<UIButton>();
        deactivateButton            = deactivateContainer.transform.Find("DeactivateButton").GetComponent<UIButton>();
        activateInput               = activateContainer.transform.Find("ActivateInput").GetComponent<UIInput>();
        useProxyCB                  = this.transform.Find("UseProxyCB").GetComponent<UIToggle>();
        proxyServerInput            = proxyContainer.transform.Find("ProxyServerInput").GetComponent<UIInput>();
        proxyPortInput              = proxyContainer.transform.Find("ProxyPortInput").GetComponent<UIInput>();
        proxyUserInput              = proxyContainer.transform.Find("ProxyUserInput").GetComponent<UIInput>();
        proxyPasswordInput          = proxyContainer.transform.Find("ProxyPasswordInput").GetComponent<UIInput>();
        // Handlers are attached in Awake and removed only in OnDestroy, so they keep firing while
        // the tab is disabled.
        license.ShowActivate        += new EventHandler<LicenseEventArgs>(License_ShowActivate);
        license.ShowActivateTrial   += new EventHandler<LicenseEventArgs>(License_ShowActivateTrial);
        license.ShowDeactivate      += new EventHandler<LicenseEventArgs>(License_ShowDeactivate);
        license.ShowLicense         += new EventHandler<LicenseEventArgs>(License_ShowLicense);
        license.ShowWorking         += new EventHandler<LicenseMessageEventArgs>(License_ShowWorking);
        license.ShowMessage         += new EventHandler<LicenseMessageEventArgs>(License_ShowMessage);
    }

    protected override void OnDestroy()
    {
        // Unity's bool conversion skips unsubscribing when the License component is already
        // destroyed. The new delegates match the ones added in Awake because delegate equality
        // compares target and method.
        if (license)
        {
            license.ShowActivate        -= new EventHandler<LicenseEventArgs>(License_ShowActivate);
            license.ShowActivateTrial   -= new EventHandler<LicenseEventArgs>(License_ShowActivateTrial);
            license.ShowDeactivate      -= new EventHandler<LicenseEventArgs>(License_ShowDeactivate);
            license.ShowLicense         -= new EventHandler<LicenseEventArgs>(License_ShowLicense);
            license.ShowWorking         -= new EventHandler<LicenseMessageEventArgs>(License_ShowWorking);
            license.ShowMessage         -= new EventHandler<LicenseMessageEventArgs>(License_ShowMessage);
        }
    }

    private void License_ShowActivate(object sender, LicenseEventArgs e)
    {  
        // Resetting the counter and cancelling the repeat ends any animation started by
        // License_ShowWorking before the label text is replaced.
        waitingAnimationCounter = 0;
        CancelInvoke(AnimateWorkingMethod);                     // Stop the working animation

        currentDescriptionLabel.text = e.Data.GetDisplayText();
        currentButton.gameObject.SetActive(true);               //The checkout button is active
        activateContainer.SetActive(true);                      //The activate button is active
        deactivateContainer.SetActive(false);                   //The deactivate button is inactive
        trialContainer.SetActive(false);
        useProxyCB.gameObject.SetActive(false);                  //Use proxy is inactive
        // UseProxyValue reads this container's own active flag, so this line keeps its current
        // visibility. After a working or license event has hidden it, it stays hidden.
        proxyContainer.gameObject.SetActive(UseProxyValue);      //The proxy container is active/inactive depending on UseProxy

        // Anchors chain the visible containers from top to bottom: activate goes under current,
        // and the proxy checkbox goes under the activate button.
        activateContainer.GetComponent<UIWidget>().SetAnchor(currentContainer);
        useProxyCB.GetComponent<UIWidget>().SetAnchor(activateButton.gameObject);

        RefreshContainers();
    }

    private void License_ShowActivateTrial(object sender, LicenseEventArgs e)
    {
        waitingAnimationCounter = 0;
        CancelInvoke(AnimateWorkingMethod);                     // Stop the working animation

        currentDescriptionLabel.text = e.Data.GetDisplayText();
        currentButton.gameObject.SetActive(true);               //The checkout button is active
        trialContainer.SetActive(true);                         //The trial button is active
        activateContainer.SetActive(true);                      //The activate button is active
        deactivateContainer.SetActive(false);                   //The deactivate button is inactive
        useProxyCB.gameObject.SetActive(false);                 //Use proxy is inactive
        proxyContainer.gameObject.SetActive(UseProxyValue);     //The proxy container is active/inactive depending on UseProxy

        trialContainer.GetComponent<UIWidget>().SetAnchor(currentContainer);
        // With the trial container shown, activate is anchored under trial instead of current,
        // giving the order current, trial, activate.
        activateContainer.GetComponent<UIWidget>().SetAnchor(trialContainer);
        useProxyCB.GetComponent<UIWidget>().SetAnchor(activateButton.gameObject);

        RefreshContainers();
    }

    private void License_ShowWorking(object sender, LicenseMessageEventArgs e)
    {
        currentButton.gameObject.SetActive(false);              //The checkout button is inactive
        activateContainer.SetActive(false);                     //The activate button is inactive
        deactivateContainer.SetActive(false);                   //The deactivate button is inactive
        trialContainer.SetActive(false);                        //The trial button is inactive
        useProxyCB.gameObject.SetActive(false);                  //Use proxy is inactive
        proxyContainer.gameObject.SetActive(false);             //The proxy container is inactive

        // Kept so AnimateWorking can restore the plain message after adding dots.
        animatedText                = e.Message;

        waitingAnimationCounter     = 0;

        // The check prevents a second repeating invoke when several working events arrive in a
        // row; the counter reset above restarts the dot count either way.
        if (!IsInvoking(AnimateWorkingMethod))
        {
            InvokeRepeating(AnimateWorkingMethod, 0, waitingAnimationTime);         // Start the working animation
        }

        currentDescriptionLabel.text    = e.Message;

        RefreshContainers();
    }

    private void License_ShowDeactivate(object sender, LicenseEventArgs e)
    {
        waitingAnimationCounter     = 0;
        CancelInvoke(AnimateWorkingMethod);                     // Stop the working animation

        currentDescriptionLabel.text    = e.Data.GetDisplayText();
        currentButton.gameObject.SetActive(true);               //The checkout button is active
        activateContainer.SetActive(false);                     //The activate button is inactive
        deactivateContainer.SetActive(true);                    //The deactivate button is active
        trialContainer.SetActive(false);                        //The trial button is inactive
        useProxyCB.gameObject.SetActive(false);                  //Use proxy is inactive
        proxyContainer.gameObject.SetActive(UseProxyValue);     //The proxy container is active/inactive depending on UseProxy

        // Deactivate is anchored under current, with the proxy checkbox under the deactivate
        // button.
        deactivateContainer.GetComponent<UIWidget>().SetAnchor(currentContainer);
        useProxyCB.GetComponent<UIWidget>().SetAnchor(deactivateButton.gameObject);

        RefreshContainers();
    }

    private void License_ShowLicense(object sender, LicenseEventArgs e)
    {
        waitingAnimationCounter     = 0;
        CancelInvoke(AnimateWorkingMethod);                     // Stop the working animation

        currentDescriptionLabel.text    = e.Data.GetDisplayText();
        // Showing a license hides every control and leaves only the description text.
        currentButton.gameObject.SetActive(false);              //The checkout button is inactive
        activateContainer.SetActive(false);                     //The activate button is inactive
        deactivateContainer.SetActive(false);                   //The deactivate button is inactive
        trialContainer.SetActive(false);                        //The trial button is inactive
        useProxyCB.gameObject.SetActive(false);                  //Use proxy is inactive
        proxyContainer.gameObject.SetActive(false);             //The proxy container is inactive

        RefreshContainers();
    }

    private void License_ShowMessage(object sender, LicenseMessageEventArgs e)
    {
        // Messages go to a separate acknowledge window and leave the panel layout unchanged.
        acknowledgeWindow.Show();
        acknowledgeWindow.SetNewWindow(Localization.Get("$MM_OptionsWindow_LICENSING_AW_TITLE"), e.Message, Localization.Get("$MM_OptionsWindow_LICENSING_AW_OK"));
    }

    /// <summary>
    /// Anchors the bottom widget to the lowest visible container. Proxy is tested first because it
    /// sits last. Other combinations, such as activate together with deactivate, leave the existing
    /// anchor untouched.
    /// </summary>
    private void ConfigBottomWidget()
    {
        if (proxyContainer.activeSelf)
        {
            bottomWidget.SetAnchor(proxyContainer);
        }
        else if(!activateContainer.activeSelf && !deactivateContainer.activeSelf && !trialContainer.activeSelf)                //Only currentContainer is visible
        {
            bottomWidget.SetAnchor(currentContainer);
        }
        else if(!activateContainer.activeSelf && deactivateContainer.activeSelf && !trialContainer.activeSelf)                 //currentContainer and deactivateContainer are visible
        {
            bottomWidget.SetAnchor(deactivateContainer);
        }
        else if(activateContainer.activeSelf && !deactivateContainer.activeSelf && !trialContainer.activeSelf)                 //currentContainer and activateContainer are visible
        {
            bottomWidget.SetAnchor(activateContainer);
        }
        else if(activateContainer.activeSelf && !deactivateContainer.activeSelf && trialContainer.activeSelf)                   //currentContainer, activateContainer and trialContainer are visible
        {                
            bottomWidget.SetAnchor(activateContainer);
        }        
    }

    /// <summary>
    /// Example with the message "Activating": three ticks show one, two and three dots with the
    /// counter at 1 to 3. The fourth tick appends a fourth dot, the counter reaches 4 and exceeds
    /// the limit of 3, and the label is reset to the plain message in the same call.
    /// </summary>
    private void AnimateWorking()
    {
        currentDescriptionLabel.text += ".";
        if (++waitingAnimationCounter > waitingAnimationLimit)
        {
            currentDescriptionLabel.text = animatedText;
            waitingAnimationCounter      = 0;
        }
    }

    /// <summary>
    /// Recomputes the layout after visibility changes. The bottom widget's target is chosen first.
    /// Then the anchors of each active container, its children and the proxy checkbox are updated
    /// before the scroll bars are recalculated.
    /// </summary>
    private void RefreshContainers()
    {
        ConfigBottomWidget();
        List<UIRect> rects = new List<UIRect>();

        if (currentContainer.activeSelf)
        {
            rects.Add(currentContainer.GetComponent<UIRect>());
            rects.AddRange(currentContainer.GetComponentsInChildren<UIRect>());
        }
        if (activateContainer.activeSelf)
        {
            rects.Add(activateContainer.GetComponent<UIRect>());
            rects.AddRange(activateContainer.GetComponentsInChildren<UIRect>());
        }
        if (deactivateContainer.activeSelf)
        {
            rects.Add(deactivateContainer.GetComponent<UIRect>());
            rects.AddRange(deactivateContainer.GetComponentsInChildren<UIRect>());
        }
        if (proxyContainer.activeSelf)
        {
            rects.Add(proxyContainer.GetComponent<UIRect>());
            rects.AddRange(proxyContainer.GetComponentsInChildren<UIRect>());
        }
        if (trialContainer.activeSelf)
        {
            rects.Add(trialContainer.GetComponent<UIRect>());
            rects.AddRange(trialContainer.GetComponentsInChildren<UIRect>());
        }
        // The proxy checkbox is included even when hidden, since each state handler re-anchors it.
        rects.Add(useProxyCB.GetComponent<UIRect>());
        for (int r = 0; r < rects.Count; ++r)
        {
            rects[r].UpdateAnchors();
        }
        scrollView.UpdateScrollbars();
    }

    /// <summary>
    /// Reached only through the confirmation window's Yes callback set in DeactivateButtonClicked.
    /// </summary>
    private async void ReturnLicense()
    {
        await license.Deactivate();
    }

    /// <summary>
    /// The UI call returns at the first await; the outcome reaches the panel through the License
    /// events.
    /// </summary>
    public async void CurrentButtonClicked()
    {
        await license.Checkout();
    }

    public async void ActivateButtonClicked(string key)
    {
        // An empty key is ignored without calling License.
        if (string.IsNullOrEmpty(key))
            return;

        await license.Activate(key);
        // The input is cleared only after Activate completes.
        activateInput.value = string.Empty;
    }

    public async void TrialButtonClicked()
    {
        await license.ActivateTrial();
    }

    public void DeactivateButtonClicked()
    {
        confirmationWindow.SetNewWindow(
            Localization.Get("$MM_OptionsWindow_LICENSING_CW_TITLE"), 
            Localization.Get("$MM_OptionsWindow_LICENSING_CW_DESCR"),
            Localization.Get("$MM_OptionsWindow_LICENSING_CW_YES"),
            Localization.Get("$MM_OptionsWindow_LICENSING_CW_NO"));
        // Replaces any earlier Yes callback, so Yes runs ReturnLicense for this confirmation.
        confirmationWindow.onYes = () => { ReturnLicense(); }; 
        confirmationWindow.Show();
    }

    /// <summary>
    /// Pulls a key out of typed or pasted text and writes it back to the input. A Match's Captures
    /// holds the whole-match capture, so each loop takes the matched text.
    /// </summary>
    public void ActivationKeySubmited(string key)
    {
        // Example: "Key: 1234-5678-9012-3456." yields 1234-5678-9012-3456; this
        // four-groups-of-four-digits form is tried first.
        Match m = new Regex(@"[0-9]{4}-[0-9]{4}-[0-9]{4}-[0-9]{4}", RegexOptions.IgnoreCase).Match(key);
        string match = string.Empty;
        if (m.Success)
        {
            foreach (Capture c in m.Captures)
            {
                if (!string.IsNullOrEmpty(c.Value))
                {
                    match = c.Value;
                    break;
                }
            }
        }
        else
        {
            // Fallback form: three groups of three letters or digits with an optional s: prefix,
            // case-insensitive, so "S:ab1-cd2-ef3" is kept whole, prefix included.
            m = new Regex(@"(s:)?[0-9A-Z]{3}-[0-9A-Z]{3}-[0-9A-Z]{3}", RegexOptions.IgnoreCase).Match(key);
            match = string.Empty;
            if (m.Success)
            {
                foreach (Capture c in m.Captures)
                {
                    if (!string.IsNullOrEmpty(c.Value))
                    {
                        match = c.Value;
                        break;
                    }
                }
            }            
        }
        // When neither pattern matches, match is empty and the typed text is cleared.
        activateInput.value = match;
    }

    #region Proxy Functions

    public bool UseProxyValue
    {
        get
        {            
            // Returns false when the container is missing or destroyed, using Unity's bool
            // conversion.
            if (!proxyContainer)
                return false;

            return proxyContainer.activeSelf;
        }
        set
        {
            // Setting the current value does nothing, which avoids a relayout and a scroll reset.
            if ((value == UseProxyValue) || !proxyContainer)
                return;

            proxyContainer.SetActive(value);
            RefreshContainers();
            // Runs after RefreshContainers so it sees the updated layout.
            scrollView.ResetPosition();
        }
    }
    #endregion
    #endregion
}
