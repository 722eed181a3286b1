/// <summary>
/// Numeric socket; only the icon sprite differs from the base socket.
/// </summary>
public class DWNumericSocketNG : DWSocketNG {
	
	/// <summary>
	/// Gets the sprite's name for a Numeric socket.
	/// </summary>
	/// <value> The sprite name. </value>
	protected override string SpriteName {
		
		get {
			
			return "dwtag_numeric";
		}
	}
}
