#region Class Documentation
/// <summary>
/// Decentralized Autonomous - Provides access to all the IO needed to control the Warning Light component
/// </summary>
#endregion

public class WarningLightDefault : OperatingMode 
{
    #region Variables

    #region Inspector variables

    /// <summary>
    /// Bit controling if the light should be on or off. If its on, the light is on.
    /// </summary>
    private BitOutput _on = new BitOutput("$C_WarningLight_OM_Default_T_OnOff_NAME");

    #endregion

    #region Internal
    WarningLight _light;
    #endregion

    #endregion

    #region MonoBehaviour Callbacks

    protected override void Awake()
    {
		base.Awake();

		_light = GetComponent<WarningLight>();

		CreateGroupIO("Default", anchor, _on);
    }
    
    private void Update ()
    {
        // Outside Run the light keeps whatever state it was reset to.
        if (mediator.Current == Contexts.Run)
            _light.On = _on.Value;
    }

	#endregion
}
