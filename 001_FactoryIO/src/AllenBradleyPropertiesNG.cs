/*
 * Shared base for the Allen-Bradley settings panels, handling the hostname field and six optional
 * tag-prefix fields. Each subclass stores its proxy in allenBradleyProxy before calling this
 * Awake, which passes it to the generic base as genericDriverProxy. UpdateContents copies proxy
 * values into the fields and then calls the UpdateLabels hook; Apply copies them back.
 */
using FactoryIO.Scripting;
using UnityEngine;

public abstract class AllenBradleyPropertiesNG : GenericDriverPropertiesNG
{
	protected AllenBradleyProxy allenBradleyProxy;
	
	protected UIInput hostnameInput;

    protected UIInput bitInputPrefixInput;
    protected UIInput bitOutputPrefixInput;
    protected UIInput floatInputPrefixInput;
    protected UIInput floatOutputPrefixInput;
    protected UIInput intInputPrefixInput;
    protected UIInput intOutputPrefixInput;
    

    protected override void Awake()
    {
        // This must come before base.Awake; a subclass that assigned allenBradleyProxy later would
        // leave genericDriverProxy null here.
        genericDriverProxy = allenBradleyProxy;
        base.Awake();
        
        hostnameInput = transform.Find("HostnameInput").GetComponent<UIInput>();
        // Each prefix field is looked up only if that child exists in the panel; otherwise it
        // stays null.
        if (transform.Find("BitInputPrefixInput"))
	        bitInputPrefixInput = transform.Find("BitInputPrefixInput").GetComponent<UIInput>();
        if (transform.Find("BitOutputPrefixInput"))
	        bitOutputPrefixInput = transform.Find("BitOutputPrefixInput").GetComponent<UIInput>();
        if (transform.Find("FloatInputPrefixInput"))
	        floatInputPrefixInput = transform.Find("FloatInputPrefixInput").GetComponent<UIInput>();
        if (transform.Find("FloatOutputPrefixInput"))
	        floatOutputPrefixInput = transform.Find("FloatOutputPrefixInput").GetComponent<UIInput>();
        if (transform.Find("IntInputPrefixInput"))
	        intInputPrefixInput = transform.Find("IntInputPrefixInput").GetComponent<UIInput>();
        if (transform.Find("IntOutputPrefixInput"))
	        intOutputPrefixInput = transform.Find("IntOutputPrefixInput").GetComponent<UIInput>();
    }

    /// <summary>
    /// Empty hook run at the end of UpdateContents, after all fields hold proxy values.
    /// </summary>
    public virtual void UpdateLabels()
    {
        
    }

	public override void UpdateContents()
	{
		base.UpdateContents();

        hostnameInput.value = allenBradleyProxy.ip_address;
        // Only the bit-input field is tested, so a panel that has it must also have the other five
        // prefix fields.
        if (bitInputPrefixInput)
        {
	        bitInputPrefixInput.value = allenBradleyProxy.bit_input_prefix;
	        bitOutputPrefixInput.value = allenBradleyProxy.bit_output_prefix;
	        floatInputPrefixInput.value = allenBradleyProxy.float_input_prefix;
	        floatOutputPrefixInput.value = allenBradleyProxy.float_output_prefix;
	        intInputPrefixInput.value = allenBradleyProxy.int_input_prefix;
	        intOutputPrefixInput.value = allenBradleyProxy.int_output_prefix;
        }

        UpdateLabels();
	}

	public override void Apply()
	{
		base.Apply();

		allenBradleyProxy.ip_address = hostnameInput.value;
		if (bitInputPrefixInput)
		{
			allenBradleyProxy.bit_input_prefix = bitInputPrefixInput.value;
			allenBradleyProxy.bit_output_prefix = bitOutputPrefixInput.value;
			allenBradleyProxy.float_input_prefix = floatInputPrefixInput.value;
			allenBradleyProxy.float_output_prefix = floatOutputPrefixInput.value;
			allenBradleyProxy.int_input_prefix = intInputPrefixInput.value;
			allenBradleyProxy.int_output_prefix = intOutputPrefixInput.value;
		}
	}
}
