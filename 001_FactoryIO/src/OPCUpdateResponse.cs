/// <summary>
/// Returns one value, status text, input error and output error per item slot, in parallel arrays
/// sized to Size at construction; Clear nulls each entry but keeps the arrays. The driver applies
/// it only when Size equals its item count.
/// </summary>
public class OPCUpdateResponse
{
    public OPCUpdateResponse() : this(0)
    {
    }
    public OPCUpdateResponse(int size)
    {
        Size = size;
        Values = new object[size];
        Status = new string[size];
        InputErrors = new string[size];
        OutputErrors = new string[size];
    }
    public void Clear()
    {
        for (int i = 0; i < Size; i++)
        {
            Values[i] = null;
            Status[i] = null;
            InputErrors[i] = null;
            OutputErrors[i] = null;
        }
    }

    public int Size { get; private set; }
    public object[] Values { get; set; }
    public string[] Status { get; set; }
    public string[] InputErrors { get; set; }
    public string[] OutputErrors { get; set; }
}
