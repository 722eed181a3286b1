/*
 * Settings panel for the LOGO TCP driver: it supplies the proxy that the LOGO base panel needs and
 * copies typed counts and offsets into the generic proxy on each control check.
 */
using UnityEngine;
using FactoryIO;
using FactoryIO.Scripting;

public sealed class SiemensLOGOPropertiesNG : SiemensLOGOBasePropertiesNG
{
	protected override void Awake()
	{
        // Must come before base.Awake, because the base copies siemensLOGOProxy into siemensProxy
        // at the start of its Awake.
        siemensLOGOProxy = new SiemensLOGOProxy(DriverManager.Instance.SiemensLOGOTCPDriver);

        base.Awake();
    }

	public override void CheckControls()
	{
		// Each count and offset field is copied to the proxy only when its control exists and its
		// text parses as an int; unparsable text leaves the proxy value as it was. This runs
		// before base.CheckControls, so the base sees the values just typed.
		if (bitInputCountInput && int.TryParse(bitInputCountInput.value, out int bitInputCount))
		{
			genericDriverProxy.bit_input_count = bitInputCount;
		}

		if (bitOutputCountInput && int.TryParse(bitOutputCountInput.value, out int bitOutputCount))
		{
			genericDriverProxy.bit_output_count = bitOutputCount;
		}

		if (numericInputCountInput && int.TryParse(numericInputCountInput.value, out int numericInputCount))
		{
			genericDriverProxy.numeric_input_count = numericInputCount;
		}

		if (numericOutputCountInput && int.TryParse(numericOutputCountInput.value, out int numericOutputCount))
		{
			genericDriverProxy.numeric_output_count = numericOutputCount;
		}

		if (bitInputOffsetInput && int.TryParse(bitInputOffsetInput.value, out int bitInputOffset))
		{
			genericDriverProxy.bit_input_offset = bitInputOffset;
		}

		if (bitOutputOffsetInput && int.TryParse(bitOutputOffsetInput.value, out int bitOutputOffset))
		{
			genericDriverProxy.bit_output_offset = bitOutputOffset;
		}

		if (numericInputOffsetInput && int.TryParse(numericInputOffsetInput.value, out int numericInputOffset))
		{
			genericDriverProxy.numeric_input_offset = numericInputOffset;
		}

		if (numericOutputOffsetInput && int.TryParse(numericOutputOffsetInput.value, out int numericOutputOffset))
		{
			genericDriverProxy.numeric_output_offset = numericOutputOffset;
		}
		base.CheckControls();
	}
}
