/*
 * Drives the instructor options panel. It reads the lock state and three option flags from an
 * InstructorProxy wrapped around the Instructor component on the object tagged "Scripting", shows
 * them, and sends lock or unlock requests back through the proxy. ConfigWindow re-syncs every
 * widget from the proxy on enable and after each lock click. The three option properties only
 * refresh the lock button. A failed unlock puts a wrong-password placeholder in the input, and
 * Update restores the normal placeholder once wrongPasswordTimer seconds have passed.
 */
using FactoryIO.Scripting;

public class OWInstructorTabNG : ContentWindowNG
{
    private InstructorProxy instructorPoxy;
    private UIInput passwordInput;
    private UIButton lockButton;
    private UILabel lockButtonLabel;
    private UIButton lockCurrentPartsCB;
    private UIButton runModeOnlyCB;
    private UIButton hideFailuresCB;
    private string password;
    /// <summary>
    /// Local copies of the proxy's option flags; the checkboxes edit these, and they reach the
    /// proxy only when LockClicked locks the scene.
    /// </summary>
    private bool lockCurrentParts, runModeOnly, hideFailures;
    /// <summary>
    /// Seconds the wrong-password placeholder stays visible before Update replaces it.
    /// </summary>
    private float wrongPasswordTimer = 2f; 
    private float wrongPasswordTimeStamp;

    protected override void Awake()
    {
        base.Awake();

        instructorPoxy      = new InstructorProxy(UnityEngine.GameObject.FindWithTag("Scripting").GetComponent<Instructor>());                
        passwordInput       = this.transform.Find("PasswordInput").GetComponent<UIInput>();
        lockButton          = this.transform.Find("LockButton").GetComponent<UIButton>();
        lockButtonLabel     = lockButton.transform.Find("Label").GetComponent<UILabel>();
        lockCurrentPartsCB  = this.transform.Find("LockCurrentPartsCB").GetComponent<UIButton>();
        runModeOnlyCB       = this.transform.Find("RunModeOnlyCB").GetComponent<UIButton>();
        hideFailuresCB      = this.transform.Find("HideFailuresCB").GetComponent<UIButton>();

        // float.MaxValue parks the timer: MaxValue + 2f rounds back to MaxValue, so Update's
        // comparison stays false until a failed unlock stores a real time.
        wrongPasswordTimeStamp = float.MaxValue;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        ConfigWindow(true);
    }

    protected override void Update()
    {
        base.Update();

        // Example: a failed unlock at time 10.0 stores that stamp; the first frame after 12.0
        // resets the placeholder and parks the stamp again, so this block runs once per failure.
        if(UnityEngine.Time.time > (wrongPasswordTimeStamp + wrongPasswordTimer))
        {
            passwordInput.defaultText = instructorPoxy.is_locked ?  
                                        (string.IsNullOrEmpty(instructorPoxy.password) ? 
                                            Localization.Get("$MM_OptionsWindow_INSTRUCTOR_INPUTPASSWORD_NONE") :
                                            Localization.Get("$MM_OptionsWindow_INSTRUCTOR_INPUTPASSWORD_INSERTPASSWORD")) :                                      
                                        Localization.Get("$MM_OptionsWindow_INSTRUCTOR_INPUTPASSWORD_ADDPASSWORD");
            wrongPasswordTimeStamp = float.MaxValue;
        }
    }

    private void ConfigWindow(bool changePasswordInput)
    {
        // Fields are set directly rather than through the properties, so ConfigLockButton runs
        // once below instead of once per flag.
        lockCurrentParts    = instructorPoxy.lock_current_parts;
        runModeOnly         = instructorPoxy.run_mode_only_on_save;
        hideFailures        = instructorPoxy.hide_failures;
        passwordInput.value = "";
        // LockClicked passes false after a failed unlock so the wrong-password placeholder it just
        // set is not overwritten here.
        if (changePasswordInput)
        {
            passwordInput.defaultText = instructorPoxy.is_locked ?
                                        (string.IsNullOrEmpty(instructorPoxy.password) ?
                                            Localization.Get("$MM_OptionsWindow_INSTRUCTOR_INPUTPASSWORD_NONE") :
                                            Localization.Get("$MM_OptionsWindow_INSTRUCTOR_INPUTPASSWORD_INSERTPASSWORD")) :
                                        Localization.Get("$MM_OptionsWindow_INSTRUCTOR_INPUTPASSWORD_ADDPASSWORD");
        }
        // The input is disabled only when the scene is locked with no password, since unlocking
        // then takes none.
        passwordInput.IsEnabled = (!instructorPoxy.is_locked || !string.IsNullOrEmpty(instructorPoxy.password));
        lockButtonLabel.text    = instructorPoxy.is_locked ? Localization.Get("$MM_OptionsWindow_INSTRUCTOR_UNLOCK") : Localization.Get("$MM_OptionsWindow_INSTRUCTOR_LOCK");
        // While locked the lock button stays enabled so the scene can be unlocked; while unlocked
        // it is enabled only if at least one option is checked.
        ConfigLockButton();
        // Options can only be edited while the scene is unlocked.
        lockCurrentPartsCB.isEnabled    = !instructorPoxy.is_locked;
        runModeOnlyCB.isEnabled         = !instructorPoxy.is_locked;
        hideFailuresCB.isEnabled        = !instructorPoxy.is_locked;
    }

    private void ConfigLockButton()
    {
        // Property setters can run before Awake assigns lockButton, so the null check skips the
        // update in that case.
        if(null != lockButton)
        {
            lockButton.isEnabled = (lockCurrentParts || runModeOnly || hideFailures || instructorPoxy.is_locked);
        }
    }

    public void LockClicked()
    {
        password = passwordInput.value;
        // An empty entry is sent as null, meaning no password.
        if (string.IsNullOrEmpty(password))
        {
            password = null;
        }

        if (instructorPoxy.is_locked)
        {
            // For a scene locked without a password, password is null here, matching what was
            // stored at lock time.
            bool unlocked = instructorPoxy.int_unlock_scene(password);
            if (!unlocked)
            {
                passwordInput.defaultText = Localization.Get("$MM_OptionsWindow_INSTRUCTOR_INPUTPASSWORD_WRONGPASSWORD");
                wrongPasswordTimeStamp    = UnityEngine.Time.time;
            }
            ConfigWindow(unlocked);
        }
        else
        {
            // Locking stores the typed password together with the three local flags in the proxy,
            // then the window is rebuilt from the proxy's new state.
            instructorPoxy.int_lock_scene(password, lockCurrentParts, runModeOnly, hideFailures);
            ConfigWindow(true);
        }
    }

    #region Properties

    /// <summary>
    /// Returns the localization key, not translated text; before Awake the proxy is null and the
    /// lock key is returned.
    /// </summary>
    public string ButtonTextValue
    {
        get
        {
            if (instructorPoxy != null)
            {
                return instructorPoxy.is_locked ? "$MM_OptionsWindow_INSTRUCTOR_UNLOCK" : "$MM_OptionsWindow_INSTRUCTOR_LOCK";
            }
            return "$MM_OptionsWindow_INSTRUCTOR_LOCK";
        }
    }

    public string PasswordValue
    {
        get { return password; }
        set { password = value; }
    }

    public bool LockCurrentPartsValue
    {
        get { return lockCurrentParts; }
        set
        {
            lockCurrentParts = value;
            ConfigLockButton();
        }
    }

    public bool RunModeOnlyValue
    {
        get { return runModeOnly; }
        set
        {
            runModeOnly = value;
            ConfigLockButton();
        }
    }

    public bool HideFailuresValue
    {
        get { return hideFailures; }
        set
        {
            hideFailures = value;
            ConfigLockButton();
        }
    }

    #endregion
}
