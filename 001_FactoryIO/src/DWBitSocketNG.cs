/// <summary>
/// Bit socket; only the icon sprite differs from the base socket.
/// </summary>
public class DWBitSocketNG : DWSocketNG {
	
	/// <summary>
	/// Gets the sprite's name for a Bit socket.
	/// </summary>
	/// <value> The sprite name. </value>
	protected override string SpriteName {
		
		get {
			
			return "dwtag_bit";
		}
	}
}
