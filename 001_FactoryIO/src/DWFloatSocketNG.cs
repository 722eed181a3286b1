/// <summary>
/// Float socket; only the icon sprite differs from the base socket.
/// </summary>
public class DWFloatSocketNG : DWSocketNG {
	
	/// <summary>
	/// Gets the sprite's name for a Float socket.
	/// </summary>
	/// <value> The sprite name. </value>
	protected override string SpriteName {
		
		get {
			
			return "dwtag_float";
		}
	}
}
