/*
 * Base for driver settings windows. It hooks a submit check onto every input, syncs an optional
 * auto-connect toggle, and commits edits through Apply whenever the window is disabled.
 */
using UnityEngine;
using FactoryIO.Scripting;
using Object = UnityEngine.Object;

public abstract class DriverPropertiesNG : ContentWindowNG
{
    public string DriverName { get; protected set; }
    public DriverBaseProxy driverProxy;
    protected UIToggle autoConnectCB;

    protected override void Awake()
    {
        base.Awake();

        if (transform.Find("AutoConnectCB"))
	        autoConnectCB = transform.Find("AutoConnectCB").GetComponent<UIToggle>();

        RegisterCheckControls();

        showTween.delay = 0.5f;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Disabling or closing the window commits the current field values, so each subclass's
        // Apply runs without a separate confirm step.
        Apply();
    }

    protected virtual void RegisterCheckControls()
    {
        // The delegate names the method by string, so it reaches subclass overrides of
        // CheckControls; inputs added after Awake are not registered.
        var checkControlsDelegate = new EventDelegate(this, "CheckControls");
        var inputs = GetComponentsInChildren<UIInput>();
        foreach (var input in inputs)
            input.onSubmit.Add(checkControlsDelegate);
    }

    public override void UpdateContents()
    {
        base.UpdateContents();

        if (autoConnectCB)
			autoConnectCB.value = AutoConnectValue;
    }
	
    public virtual void CheckControls() { }

    public virtual void Apply()
    {
		// Every input loses focus before any value is read.
		var inputs = GetComponentsInChildren<UIInput>();
		foreach (var input in inputs)
		    input.RemoveFocus();

		if (autoConnectCB)
            AutoConnectValue = autoConnectCB.value;
    }

	public virtual void Reset()
    {
        driverProxy.reset();
    }

    protected virtual bool AutoConnectValue {
        get => driverProxy?.auto_connect ?? false;
        set { if (driverProxy != null) driverProxy.auto_connect = value; }
    }
}
