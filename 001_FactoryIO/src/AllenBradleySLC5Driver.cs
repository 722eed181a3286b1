/*
 * Specializes AllenBradleyDriver: after base setup it sets the proxy name, connects through the
 * client with the "slc505" driver string, and supplies default address prefixes and offsets.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllenBradleySLC5Driver : AllenBradleyDriver
{
	#region Public Properties

	public override string DriverName => "AllenBradleySLC5";

	#endregion

	#region Protected Methods

	protected override void Awake()
	{
		base.Awake();

		proxyName = "allen_bradley_slc5";
	}

	protected override void DoConnect()
	{
		client.Connect(IPAddress, CIPPath, "slc505");
	}

	public override void ResetPointIOOffset()
	{
		base.ResetPointIOOffset();

		BitInputOffset = 0;

		BitOutputOffset = 0;

		FloatInputOffset = 0;

		// Float and int outputs share the F8: and N7: prefixes with the inputs, but their offsets
		// start at 4 rather than 0.
		FloatOutputOffset = 4;

		IntInputOffset = 0;

		IntOutputOffset = 4;
	}

	protected override string DefaultBitInputPrefix => "B3:";

	protected override string DefaultBitOutputPrefix => "O:2.";

	protected override string DefaultFloatInputPrefix => "F8:";

	protected override string DefaultFloatOutputPrefix => "F8:";

	protected override string DefaultIntInputPrefix => "N7:";

	protected override string DefaultIntOutputPrefix => "N7:";

	#endregion
}
