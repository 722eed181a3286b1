/// <summary>
/// Default emitter mode. Every frame, it copies one emit bit into Emitter.Emit. That bit's forced
/// value is set to true and enabled.
/// </summary>
public class EmitterDefault : OperatingMode
{
	private Emitter _emitter;
	private BitOutput _emit = new BitOutput("$C_Emitter_OM_Default_T_Emit_NAME");

	protected override void Awake()
	{
		base.Awake();
		_emitter = component as Emitter;

		_emit.ForcedValue = true;
		_emit.UseForcedValue = true;

		this.CreateGroupIO("Default", anchor, _emit);
	}

	void Update()
	{
		_emitter.Emit = _emit.Value;
	}

}
