using UnityEngine;

#region Class Documentation
/// <summary>
/// Decentralized Autonomous - Provides access to all the IO needed to control the Alarm Siren Component
/// </summary>
#endregion

public class AlarmSirenDefault : OperatingMode 
{
	#region Variables

	#region Inspector variables

	/// <summary>
	/// Bit to control the Siren
	/// </summary>
	BitOutput _play = new BitOutput("$C_AlarmSiren_OM_Default_T_OnOff_NAME");

	#endregion

	#region Internal
	AlarmSiren _siren;
	#endregion

	#endregion

	#region MonoBehaviour Callbacks

	protected override void Awake ()
	{
		base.Awake();

		_siren = GetComponent<AlarmSiren>();

		CreateGroupIO("Default", anchor, _play);
	}


	private void Update ()
	{
		if (mediator.Current == Contexts.Run)
			_siren.IsOn = _play.Value;
    }

	#endregion
}
