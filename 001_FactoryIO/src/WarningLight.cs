/*
 * Rotating beacon driven by On in Run while not paused. When On changes, Update toggles the beam
 * renderer and lens flare and sets the emissive colour of the light and reflector. While on, it
 * spins lampPivot about its own up axis. ResetState, on the switch to Edit, turns everything off.
 * Deserialize reads older files by hand.
 */
using UnityEngine;
using System;
using System.Xml;

#region Class Documentation
/// <summary>
/// Behavior of the Warning Light
/// </summary>
#endregion

public class WarningLight : ComponentIO 
{
	private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

	#region Variables

	#region Internal


	public bool On { get; set; }
	/// <summary>
	/// Starts true, as after ResetState, so with On false the first Update sees a change and
	/// applies the off look.
	/// </summary>
	bool _lastOn = true;
	#endregion

	#region From Inspector
	public float speed = 600;

	/// <summary>
	/// Where the transform will be rotating
	/// </summary>
	public Transform lampPivot;
	public Renderer beam;
	public LensFlare flare;

	public Renderer lightRenderer;
	public Color onColor = Color.green;
	public Color offColor = Color.gray;

	public Renderer reflectorRenderer;
	protected override NumberSequence InstanceNumbers { get { return s_instanceNumbers; } }

	#endregion

	#endregion

	#region Monobehaviour Callbacks

	private void Start()
	{
		Common.SetEmissiveColor(lightRenderer, 0, On ? onColor : offColor);
		Common.SetEmissiveColor(reflectorRenderer, 0, On ? onColor : offColor);
	}

	private void Update()
    {
		if (mediator.Current != Contexts.Run || scene.Paused)
			return;

		if (On != _lastOn)
		{
			_lastOn = On;
			beam.enabled = On;
			flare.enabled = On;
			Common.SetEmissiveColor(lightRenderer, 0, On ? onColor : offColor);

			Common.SetEmissiveColor(reflectorRenderer, 0, On ? onColor : offColor);
		}

		if (On)
			lampPivot.RotateAround(lampPivot.position, lampPivot.up, speed * Time.deltaTime);
    }


	protected override void OnChangeToEdit()
	{
		ResetState();
	}

	protected override void ResetState()
	{
		beam.enabled = false;
		flare.enabled = false;
        On = false;
		_lastOn = true;
        Common.SetEmissiveColor(lightRenderer, 0, offColor);

		Common.SetEmissiveColor(reflectorRenderer, 0, offColor);
	}

	#endregion

	#region Deserialize

	/// <summary>
	/// Files from 2.1.3 on use the base format. For older files, the mode is cleared first. The
	/// data is loaded only if the stored mode index is 0; otherwise mode 0 is just selected without
	/// loading.
	/// </summary>
	public override void Deserialize(XmlNode node, Version version)
    {
		if (version >= new Version(2, 1, 3))
		{
			base.Deserialize(node, version);
			return;
		}

		XmlNode csioNode = node.SelectSingleNode("ComponentIO");
		// Nothing is done without a ComponentIO node or at least one operating mode.
		if (csioNode == null || operatingModes.Length == 0) return;

		SetOperatingMode(-1);
		//Look for stored OperatingMode index 
		int storedOMIndex = int.Parse(csioNode.Attributes["CurrentOperatingMode"].Value);
		if (storedOMIndex == 0)
		{
			//Load the data
			base.Deserialize(node, version);
		}
		else
			SetOperatingMode(0);
	}
	#endregion
}
