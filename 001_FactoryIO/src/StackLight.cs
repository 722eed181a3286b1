/*
 * Lights three material slots of one renderer, chosen by greenMatIndex, yellowMatIndex and
 * redMatIndex, in their colours or black according to GreenOn, YellowOn and RedOn. Other code sets
 * the flags. Update repaints every slot each frame outside Edit while not paused. ResetState runs
 * on the switch to Edit, darkens all slots and clears the flags.
 */
using UnityEngine;

#region Class Documentation
/// <summary>
/// Behavior of the Stack Light
/// </summary>
#endregion
public class StackLight : ComponentIO 
{
	private static readonly NumberSequence s_instanceNumbers = new NumberSequence();
    #region Variables

    #region Internal
    public bool GreenOn { get; set; }
    public bool YellowOn { get; set; }
    public bool RedOn { get; set; }

	Color _colorOff = Color.black;
	#endregion

	#region From Inspector
	public Renderer emissiveRenderer;
    public Color greenOn;
    public Color yellowOn;
    public Color redOn;

    public int greenMatIndex = 0;
    public int yellowMatIndex = 1;
    public int redMatIndex = 2;
	protected override NumberSequence InstanceNumbers { get { return s_instanceNumbers; } }

	#endregion

	#endregion

	#region Monobehaviour Callbacks

	private void Start()
	{
		// Starts with every slot dark.
		Common.SetEmissiveColor(emissiveRenderer, greenMatIndex, _colorOff);
		Common.SetEmissiveColor(emissiveRenderer, yellowMatIndex, _colorOff);
		Common.SetEmissiveColor(emissiveRenderer, redMatIndex, _colorOff);
	}

	private void Update()
    {
		// Any context other than Edit refreshes the lights, not only Run.
		if (mediator.Current==Contexts.Edit) return;

		if (scene.Paused) return;

		Common.SetEmissiveColor(emissiveRenderer, greenMatIndex, GreenOn ? greenOn : _colorOff);
		Common.SetEmissiveColor(emissiveRenderer, yellowMatIndex, YellowOn ? yellowOn : _colorOff);
		Common.SetEmissiveColor(emissiveRenderer, redMatIndex, RedOn ? redOn : _colorOff);
	}


	protected override void OnChangeToEdit()
	{
		ResetState();
	}

	protected override void ResetState()
	{
		Common.SetEmissiveColor(emissiveRenderer, greenMatIndex, _colorOff);
		Common.SetEmissiveColor(emissiveRenderer, yellowMatIndex, _colorOff);
		Common.SetEmissiveColor(emissiveRenderer, redMatIndex, _colorOff);

		GreenOn = false;
		RedOn = false;
		YellowOn = false;
	}

    
    #endregion
}
