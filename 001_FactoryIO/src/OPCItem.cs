/// <summary>
/// Holds one item's ID, display name, data type and latest status and error texts.
/// </summary>
public class OPCItem
{
    public OPCDataType DataType;
    public string ID;
    public string DisplayName;
    public string Status;
    public string InputError;
    public string OutputError;
}
