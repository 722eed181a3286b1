/// <summary>
/// The data type of a server item, as the server reports it when browsing; Undefined when it is not known.
/// </summary>
public enum OPCDataType
{
    Undefined,
    Boolean,
    Integer,
    Float,
    Double,
    String
}
