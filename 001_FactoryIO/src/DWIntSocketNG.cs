/// <summary>
/// Int socket; only the icon sprite differs from the base socket.
/// </summary>
public class DWIntSocketNG : DWSocketNG {

	/// <summary>
	/// Gets the sprite's name for an Int socket.
	/// </summary>
	/// <value> The sprite name. </value>
	protected override string SpriteName {
		
		get {
			
			return "dwtag_int";
		}
	}
}
