/*
 * Base row of the quick-tags list that shows and edits one point. SetIO wires a point in, and
 * Update then keeps the address column, failure buttons, input colliders and hover popup in step
 * with it each frame. User edits to name, address, failure state or forcing never write the point
 * directly: each builds a PointIOProxy copy, changes one field and passes it to the UI's
 * AddChangePointIOCommand with a label. Subclasses fill the value field in ConfigValue, which runs
 * on SetIO and whenever forcing is toggled.
 */
using FactoryIO.Scripting;
using UnityEngine;

public abstract class QuickTagNG : MonoBehaviour
{
    private InstructorProxy instructorProxy;
    protected FactoryIO.Scripting.UI ui;
    UIToggle toggle;
    UIInput nameInput;
    UIInput addressInput;
    UISprite backgroundSprite;
    UISprite checkmarkSprite;
    UIButton shortCircuitButton;
    UIButton openCircuitButton;
    UIButton noneFailureButton;
    UIButton useForcedButton;

    QuickTagsTableNG quickTagsTable;

    GameObject separatorGO;
    GameObject addressGO;

    bool updateNow;
    bool cachedToggleValue;
    float lastClickTime;
    float catchTime = 0.25f;
    float _showDetailsTimeout = float.MaxValue;


    /// <summary>
    /// Makes Awake run once, whether Unity calls it first or SetIO does.
    /// </summary>
    bool awoke;
    protected virtual void Awake()
    {
        if (awoke)
            return;

        awoke = true;

        ui = GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.UI>();
        GameObject uiBaseGO = GameObject.FindWithTag("UiBase");
        instructorProxy = ui.InstructorProxy;
        toggle = GetComponent<UIToggle>();
        nameInput = transform.Find("NameInput").GetComponent<UIInput>();
        addressInput = transform.Find("AddressInput").GetComponent<UIInput>();
        backgroundSprite = transform.Find("Background").GetComponent<UISprite>();
        checkmarkSprite = transform.Find("Checkmark").GetComponent<UISprite>();

        shortCircuitButton = transform.Find("ShortCircuitButton").GetComponent<UIButton>();
        openCircuitButton = transform.Find("OpenCircuitButton").GetComponent<UIButton>();
        noneFailureButton = transform.Find("NoneFailureButton").GetComponent<UIButton>();
        useForcedButton = transform.Find("UseForcedButton").GetComponent<UIButton>();

        separatorGO = transform.Find("SeparatorLabel").gameObject;
        addressGO = transform.Find("AddressInput").gameObject;

        quickTagsTable = uiBaseGO.transform.Find("QuickTagsTable").GetComponent<QuickTagsTableNG>();

        // Rename events refresh the displayed name; OnDestroy unsubscribes so the event stops
        // reaching this row once it is destroyed.
        DriverManager.Instance.IONamesChanged += UpdateNameInput;
    }

    public PointIO PointIO { get; protected set; }

    public InstructorProxy InstructorProxy { get => instructorProxy; set => instructorProxy = value; }

    protected virtual void Update()
    {
        if (PointIO == null)
            return;

        // Only the separator's active state is checked, so the separator and the address field are
        // always switched together.
        if (!(ui.TagsAddressVisible) && separatorGO.activeSelf)
        {
            separatorGO.SetActive(false);
            addressGO.SetActive(false);
        }
        else if (ui.TagsAddressVisible && !(separatorGO.activeSelf))
        {
            separatorGO.SetActive(true);
            addressGO.SetActive(true);
        }

        UpdateFailuresButtons();

        // Colliders and anchors are recomputed only when the selection changes or updateNow is set
        // (by SetIO or ConfigPermissions), not every frame. Name and address accept clicks only
        // while this row is selected and the point is not locked.
        if (cachedToggleValue != toggle.value || updateNow)
        {
            nameInput.GetComponent<Collider>().enabled = (toggle.value && !PointIO.IsLocked);
            addressInput.GetComponent<Collider>().enabled = (toggle.value && !PointIO.IsLocked);

            UpdateAnchors();

            cachedToggleValue = toggle.value;
            updateNow = false;
        }

        // OnHoverIn sets this to half a second ahead in real time, so the details popup appears
        // after the pointer has rested 0.5 s; resetting it to MaxValue makes the popup fire only
        // once per hover.
        if (RealTime.time > _showDetailsTimeout)
        {
            _showDetailsTimeout = float.MaxValue;
            UITagDetails.Show(PointIO, true);
        }
    }

    private void OnDestroy()
    {
        if (DriverManager.Instance != null)
            DriverManager.Instance.IONamesChanged -= UpdateNameInput;
    }

    protected void UpdateNameInput()
    {
        if (!nameInput || !addressInput) return; // Check just in case the gameobject was destroyed

        if (PointIO != null)
        {
            // An empty or null name shows the localized no-name text, and that text also becomes
            // the GameObject's name below.
            nameInput.value = string.IsNullOrEmpty(PointIO.Name) ? Localization.Get("$C_NONAME") : PointIO.Name;
            addressInput.value = PointIO.Address.ToString();
        }

        name = nameInput.value;

        UpdateAnchors();
    }

    private void UpdateFailuresButtons()
    {
        if (PointIO == null)
            return;

        useForcedButton.gameObject.SetActive(PointIO.UseForcedValue);

        // Failure buttons are hidden while the value is forced or failures are hidden
        bool failuresAllowed = !PointIO.UseForcedValue && !instructorProxy.hide_failures;

        // At most one failure button shows, in this order of precedence: short circuit, then open
        // circuit, then none when neither failure is set.
        shortCircuitButton.gameObject.SetActive(PointIO.ShortCircuit && failuresAllowed);
        openCircuitButton.gameObject.SetActive(PointIO.OpenCircuit && !PointIO.ShortCircuit && failuresAllowed);
        noneFailureButton.gameObject.SetActive(!PointIO.OpenCircuit && !PointIO.ShortCircuit && failuresAllowed);
    }


    private void UpdateAnchors()
    {
        // Since the size of some elements (like the text being written) change with user input,
        // their anchors need to be updated manually.

        backgroundSprite.UpdateAnchors();
        checkmarkSprite.UpdateAnchors();

        shortCircuitButton.GetComponent<UIWidget>().UpdateAnchors();
        openCircuitButton.GetComponent<UIWidget>().UpdateAnchors();
        noneFailureButton.GetComponent<UIWidget>().UpdateAnchors();
        useForcedButton.GetComponent<UIWidget>().UpdateAnchors();
    }

    protected void ForceUpdate()
    {
        updateNow = true;
        Update();
    }

    public virtual void SetIO(PointIO pointIO)
    {
        if(!awoke) 
            Awake();

        PointIO = pointIO;


        // ConfigValue runs after PointIO is assigned and before ForceUpdate, so the value field is
        // filled before the first forced refresh.
        ConfigValue();
        
        ForceUpdate();
    }

    protected abstract void ConfigValue();

    public void AddressInputSubmited()
    {
        if (PointIO == null)
            return;

        int outAddress;
        // Text that is not an integer is ignored; a valid one is written back in normal form, so
        // "007" becomes "7".
        if (!int.TryParse(addressInput.value, out outAddress))
            return;

        ui.AddChangePointIOCommand(PointIO, new PointIOProxy(PointIO) { Address = outAddress }, "[Tag Address]");
        addressInput.value = outAddress.ToString();
    }

    public void NameInputSubmited()
    {
        if (PointIO == null) return;

        ui.AddChangePointIOCommand(PointIO, new PointIOProxy(PointIO) { Name = nameInput.value }, "[Tag Name]");
    }

    public void NameInputChanged()
    {
        UpdateAnchors();
    }

    public void AnyButtonClicked()
    {
        toggle.value = true;
    }

    public void BackgroundClicked()
    {
        // Two clicks less than catchTime (0.25 s) apart set WantsFocus true; any slower click sets
        // it false.
        if(PointIO != null) PointIO.WantsFocus = (Time.time - lastClickTime) < catchTime;

        lastClickTime = Time.time;
    }

    public void RemoveClicked()
    {
        quickTagsTable.RemoveQuickTag(PointIO);
    }

    public void ConfigPermissions()
    {
        updateNow = true;
    }


    public void ShortCircuitClicked()
    {
        // In NGUI, touch ID -1 is the left mouse button and -2 the right. The three buttons form a
        // cycle: a left click steps none to short to open to none, and a right click steps the
        // other way.
        SetFailure(UICamera.currentTouchID == -1, false);
    }

    public void OpenCircuitClicked()
    {
        SetFailure(false, UICamera.currentTouchID == -2);
    }

    public void NoneClicked()
    {
        SetFailure(UICamera.currentTouchID == -2, UICamera.currentTouchID == -1);
    }

    void SetFailure(bool openCircuit, bool shortCircuit)
    {
        PointIOProxy proxy = new PointIOProxy(PointIO);
        proxy.OpenCircuit = openCircuit;
        proxy.ShortCircuit = shortCircuit;
        ui.AddChangePointIOCommand(PointIO, proxy, "[Tag Failure]");
    }

    public void ReleaseClicked()
    {
        UseForcedValue = false;
    }

    public virtual void SetUseForcedClicked()
    {
        UseForcedValue = true;
    }

    public void UseForcedHovered()
    {
        // While hovered, the forced badge reads as a release action; otherwise it reads as forced.
        string key = useForcedButton.isHover ? "$QUICKTAG_RELEASE" : "$QUICKTAG_FORCED";
        useForcedButton.GetComponent<UILocalize>().SetKey(key);
    }

    public void OnHoverIn()
    {
        _showDetailsTimeout = RealTime.time + 0.5f;
    }

    public void OnHoverOut()
    {
        _showDetailsTimeout = float.MaxValue;
        UITagDetails.Show(null, false);
    }

    public bool UseForcedValue
    {
        get { return PointIO != null && PointIO.UseForcedValue; }
        set
        {
            if (PointIO == null)
                return;

            PointIOProxy proxy = new PointIOProxy(PointIO);
            proxy.UseForcedValue = value;
            ui.AddChangePointIOCommand(PointIO, proxy, "[Tag Use Force]");
            
            // Refreshes the value field and the button label straight after the change is
            // submitted.
            ConfigValue();

            UseForcedHovered();
        }
    }
}
