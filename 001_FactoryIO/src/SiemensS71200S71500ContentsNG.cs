using UnityEngine;
using FactoryIO.Scripting;

public class SiemensS71200S71500ContentsNG : SiemensS7ContentsNG
{

    protected override void Awake()
    {
        // Creates a plain SiemensS7Proxy over the S7-1200/S7-1500 driver and passes it up through
        // siemensS7Proxy and siemensProxy, so both fields refer to this one object.
        siemensS7Proxy = new SiemensS7Proxy(DriverManager.Instance.SiemensS71200S71500TCPDriver);
        base.Awake();
    }

    protected override void SetBitInputSocketName(int index)
    {
        // bit_input_offset 1 with index 9 gives %I2.1.
        biSockets[index].Name = string.Format("{0}{1}.{2}", siemensProxy.di_uses_variable_memory ? "V" : "%I", siemensProxy.bit_input_offset + (index / 8), index % 8);
    }

    protected override void SetBitOutputSocketName(int index)
    {
        boSockets[index].Name = string.Format("{0}{1}.{2}", siemensProxy.do_uses_variable_memory ? "V" : "%Q", siemensProxy.bit_output_offset + (index / 8), index % 8);
    }
    protected override void SetNumericInputSocketName(int index, PointIO pointIO)
    {
        // Word mode places points 2 bytes apart and double-word mode 4 bytes apart: offset 64 with
        // index 2 gives %ID72, or VD72 when ai_uses_variable_memory is set.
        int offset = siemensS7Proxy.numeric_input_offset + (index * (siemensS7Proxy.use_words ? 2 : 4));
        string proto = siemensS7Proxy.ai_uses_variable_memory ? "V" : "%I";
        string type = siemensS7Proxy.use_words ? "W" : "D";
        // Update output DataType (if possible)
        if(pointIO != null) {
            niSockets[index].DataType = GetDataTypeFor(pointIO);
        }
        niSockets[index].Name = string.Format("{0}{1}{2}", proto, type, offset);
    }
    protected override void SetNumericOutputSocketName(int index, PointIO pointIO)
    {
        int offset = siemensS7Proxy.numeric_output_offset + (index * (siemensS7Proxy.use_words ? 2 : 4));
        string proto = siemensS7Proxy.ao_uses_variable_memory ? "V" : "%Q";
        string type = siemensS7Proxy.use_words ? "W" : "D";
        // Update input DataType (if possible)
        if(pointIO != null) {
            noSockets[index].DataType = GetDataTypeFor(pointIO);
        }
        noSockets[index].Name = string.Format("{0}{1}{2}", proto, type, offset);
    }
}
