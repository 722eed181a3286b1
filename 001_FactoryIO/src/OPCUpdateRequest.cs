/*
 * Carries one outgoing value per item slot, null where nothing is sent; Clear nulls each slot but
 * keeps the size.
 */
using System;

public class OPCUpdateRequest
{
    public OPCUpdateRequest()
        : this(0)
    {
    }
 
    public OPCUpdateRequest(int size)
    {
        Size = size;
        Values = new Object[size];
    }

    public void Clear()
    {
        for (int i = 0; i < Values.Length; i++)
        {
            Values[i] = null;
        }
    }

    public int Size { get; private set; }
    public Object[] Values { get; private set; }
}
