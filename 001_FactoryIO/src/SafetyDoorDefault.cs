#region Class Documentation
/// <summary>
/// Decentralized Autonomous - Provides access to all the IO needed to control the Safety Fence
/// </summary>
#endregion
public class SafetyDoorDefault : OperatingMode 
{
    #region Variables

    #region Inspector variables

    /// <summary>
    /// Whether the door of the Safety Fence is closed.
    /// </summary>
    BitInput _closed = new BitInput("$C_SafetyDoor_OM_Default_T_OnOff_NAME");

    #endregion

    #region Internal
    SafetyDoor _door;

    #endregion

    #endregion

    #region MonoBehaviour Callbacks

    protected override void Awake ()
    {
		base.Awake ();

		_door = GetComponent<SafetyDoor> ();

		CreateGroupIO ("Default", anchor, _closed);
    }

    private void Update ()
    {
		// The input keeps its last value outside Run.
		if (mediator.Current == Contexts.Run)
		    _closed.Value = _door.Closed;
    }

    #endregion
}
