/*
 * Fills the PLCSIM driver panel with one socket per I/O point and labels each socket with a
 * Siemens address. ConfigChunks clears the main chunk, adds sockets according to the lengths of
 * the proxy's four point arrays and names each one from its index, the proxy's offsets and two
 * switches. A V5 PLC type drops the leading %, and use_words picks W or D numeric addresses and
 * the Int, DInt or Real type shown. When a numeric tag gets a new point, its handler renames that
 * socket.
 */
using UnityEngine;
using FactoryIO.Scripting;

public class S7PLCSIMContents : GenericDriverContentsNG
{
    S7PLCSIMProxy plcsimProxy;
    GenericDriverChunkNG chunk;

    protected override void Awake()
    {
        plcsimProxy = new S7PLCSIMProxy(DriverManager.Instance.SiemensS7PLCSIMDriver);
        // driverProxy is set before base.Awake runs, and it refers to the same proxy object as
        // plcsimProxy.
        driverProxy = plcsimProxy;
        chunk = transform.Find("MainChunk").GetComponent<GenericDriverChunkNG>();

        base.Awake();
    }

    public override void ConfigChunks()
    {
        base.ConfigChunks();

        // Clear items from other PLCs
        chunk.ClearItems();

        int bI = driverProxy.bit_input_array.Length;
        int bO = driverProxy.bit_output_array.Length;
        int nI = driverProxy.numeric_input_array.Length;
        int nO = driverProxy.numeric_output_array.Length;

        for(int i = 0; i < bI; ++i) { 
            AddBitInputToChunk(chunk);
            SetBitInputSocketName(i);
        }
        for(int i = 0; i < bO; ++i) { 
            AddBitOutputToChunk(chunk);
            SetBitOutputSocketName(i);
        }
        for(int i = 0; i < nI; ++i) { 
            AddNumericInputToChunk(chunk);
            SetNumericInputSocketName(i, plcsimProxy.numeric_input_array[i]);
        }
        for(int i = 0; i < nO; ++i) { 
            AddNumericOutputToChunk(chunk);
            SetNumericOutputSocketName(i, plcsimProxy.numeric_output_array[i]);
        }

        UpdateProperties();
        chunk.Configurate();
        ScreenSizeChanged();
    }

    public override void OnNumericInputChanged(DWTagItemNG tag)
    {
        base.OnNumericInputChanged(tag);
        // Renames the socket with the tag's new point so that its data type follows that point;
        // the address depends only on the index.
        SetNumericInputSocketName(tag.Index, tag.PointIO);
    }

    public override void OnNumericOutputChanged(DWTagItemNG tag)
    {
        base.OnNumericOutputChanged(tag);
        SetNumericOutputSocketName(tag.Index, tag.PointIO);
    }

    bool IsV5()
    {
        // Casts the stored integer plc_type to the driver's PLCType enum to test for a V5 model.
        return ((S7PLCSIMDriver.PLCType)plcsimProxy.plc_type).IsV5();
    }

    protected void SetBitInputSocketName(int index)
    {
        // Eight bits fill one byte: bit_input_offset 0 with index 10 gives %I1.2, or I1.2 on a V5
        // model.
        biSockets[index].Name = string.Format("{0}{1}.{2}", (IsV5()) ? "I" : "%I", plcsimProxy.bit_input_offset + (index / 8), index % 8);
    }
    protected void SetBitOutputSocketName(int index)
    {
        boSockets[index].Name = string.Format("{0}{1}.{2}", (IsV5()) ? "Q" : "%Q", plcsimProxy.bit_output_offset + (index / 8), index % 8);
    }

    protected void SetNumericInputSocketName(int index, PointIO pointIO)
    {
        // Points are 2 bytes apart in word mode and 4 bytes apart otherwise: offset 100 with index
        // 3 gives %IW106 in word mode and %ID112 without it.
        int offset = plcsimProxy.numeric_input_offset + (index * (plcsimProxy.use_words ? 2 : 4));
        string proto = (IsV5()) ? "I" : "%I";
        string type = (plcsimProxy.use_words) ? "W" : "D";
        // Update output DataType (if possible) 
        if(pointIO != null) { 
            niSockets[index].DataType = GetDataTypeFor(pointIO);
        }
        niSockets[index].Name = string.Format("{0}{1}{2}", proto, type, offset);
    }
    protected void SetNumericOutputSocketName(int index, PointIO pointIO)
    {
        int offset = plcsimProxy.numeric_output_offset + (index * (plcsimProxy.use_words ? 2 : 4));
        string proto = (IsV5()) ? "Q" : "%Q";
        string type = (plcsimProxy.use_words) ? "W" : "D";
        // Update input DataType (if possible) 
        if(pointIO != null) { 
            noSockets[index].DataType = GetDataTypeFor(pointIO);
        }
        noSockets[index].Name = string.Format("{0}{1}{2}", proto, type, offset);
    }

    public override string GetDataTypeFor(PointIO point)
    {
        // In word mode a Float point is also shown as Int, since a 16-bit slot cannot hold a
        // 32-bit Real.
        switch(point.Type) {
            case (PointIO.DataType.Bit):
                return "Bool";
            // We use Int if 16 bits representation is active
            // DInt otherwise.
            case (PointIO.DataType.Int):
                return (plcsimProxy.use_words) ? "Int" : "DInt";
            case (PointIO.DataType.Float):
                return (plcsimProxy.use_words) ? "Int" : "Real";
            default:
                return "Other";
        }
    }
}
