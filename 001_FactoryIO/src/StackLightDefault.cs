using System.Xml;
using System;
using UnityEngine;

#region Class Documentation
/// <summary>
/// Decentralized Autonomous - Provides access to all the IO needed to control the Stack Light Component
/// </summary>
#endregion

public class StackLightDefault : OperatingMode 
{
	#region Variables

	#region Inspector variables

	/// <summary>
	/// Bit output that controls wether the red status indicator is on or off. If the red indicator
	/// is on, the red light of the stack light is illuminating.
	///</summary>
	private BitOutput _redOn = new BitOutput("$C_VisualStatusIndicator_OM_Default_T_RedLight_NAME");

	/// <summary>
	/// Bit output that controls wether the yellow status indicator is on or off. If the yellow indicator
	/// is on, the yellow light of the stack light is illuminating.
	///</summary>
	private BitOutput _yellowOn = new BitOutput("$C_VisualStatusIndicator_OM_Default_T_YellowLight_NAME");

	/// <summary>
	/// Bit output that controls wether the green status indicator is on or off. If the green indicator
	/// is on, the green light of the stack light is illuminating.
	///</summary>
	private BitOutput _greenOn = new BitOutput("$C_VisualStatusIndicator_OM_Default_T_GreenLight_NAME");


	public Transform anchorRed;
	public Transform anchorYellow;
	public Transform anchorGreen;
	#endregion

	#region Internal
	StackLight _light;

	#endregion

	#endregion

	#region MonoBehaviour Callbacks

	protected override void Awake()
	{
		base.Awake();

		_light = GetComponent<StackLight>();

		CreateGroupIO("Red", anchorRed, _redOn);
		CreateGroupIO("Yellow", anchorYellow, _yellowOn);
		CreateGroupIO("Green", anchorGreen, _greenOn);
	}

	private void Update()
    {
		if (mediator.Current != Contexts.Run)
			return;

        _light.GreenOn = _greenOn.Value;
		_light.YellowOn = _yellowOn.Value;
		_light.RedOn = _redOn.Value;
	}

	public override bool Deserialize(XmlNode node, Version version)
	{
		// Files from 2.0.0 on use the standard layout.
		if (version >= new Version(2, 0, 0))
			return base.Deserialize(node, version);

		try
		{
			// Older files keep all three bits under the first group, in red, yellow, green order,
			// matching the group creation order in Awake.
			var bios = node.SelectNodes("GroupIO")[0].SelectNodes("BinaryOutput");
			groupIOList[0].BinaryOutputs[0].Deserialize(bios[0]);
			groupIOList[1].BinaryOutputs[0].Deserialize(bios[1]);
			groupIOList[2].BinaryOutputs[0].Deserialize(bios[2]);
			// Any missing node or index mismatch is logged and reported as a failed load.
			return true;
		}
		catch(Exception ex)
		{
			Debug.Log(ex.Message);
			return false;
		}
	}
	#endregion
}
