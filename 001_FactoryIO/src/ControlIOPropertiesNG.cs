/// <summary>
/// Has no extra fields; it uses only the generic driver settings.
/// </summary>
public sealed class ControlIOPropertiesNG : GenericDriverPropertiesNG
{
}
