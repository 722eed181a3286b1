using UnityEngine;
using FactoryIO.Scripting;

public class SiemensS7300S7400ContentsNG : SiemensS7ContentsNG
{
    SiemensS7300S7400Proxy siemensS7300S7400Proxy;

    protected override void Awake()
    {
        siemensS7300S7400Proxy = new SiemensS7300S7400Proxy(DriverManager.Instance.SiemensS7300S7400TCPDriver);
        // Stored before base.Awake, which passes it on as siemensProxy and driverProxy.
        siemensS7Proxy = siemensS7300S7400Proxy;
        base.Awake();
    }

    protected override void SetBitInputSocketName(int index)
    {
        biSockets[index].Name = string.Format("{0}{1}.{2}", siemensProxy.di_uses_variable_memory ? "V" : "I", siemensProxy.bit_input_offset + (index / 8), index % 8);
    }

    protected override void SetBitOutputSocketName(int index)
    {
        // bit_output_offset 2 with index 9 gives Q3.1, or V3.1 when do_uses_variable_memory is
        // set.
        boSockets[index].Name = string.Format("{0}{1}.{2}", siemensProxy.do_uses_variable_memory ? "V" : "Q", siemensProxy.bit_output_offset + (index / 8), index % 8);
    }
    protected override void SetNumericInputSocketName(int index, PointIO pointIO)
    {
        int offset = siemensS7Proxy.numeric_input_offset + (index * (siemensS7Proxy.use_words ? 2 : 4));
        string proto = siemensS7Proxy.ai_uses_variable_memory ? "V" : "I";
        string type = siemensS7Proxy.use_words ? "W" : "D";
        // Update output DataType (if possible)
        if(pointIO != null) {
            niSockets[index].DataType = GetDataTypeFor(pointIO);
        }
        niSockets[index].Name = string.Format("{0}{1}{2}", proto, type, offset);
    }
    protected override void SetNumericOutputSocketName(int index, PointIO pointIO)
    {
        // Offset 0 with index 5 gives QW10 in word mode or QD20 in double-word mode.
        int offset = siemensS7Proxy.numeric_output_offset + (index * (siemensS7Proxy.use_words ? 2 : 4));
        string proto = siemensS7Proxy.ao_uses_variable_memory ? "V" : "Q";
        string type = siemensS7Proxy.use_words ? "W" : "D";
        // Update input DataType (if possible)
        if(pointIO != null) {
            noSockets[index].DataType = GetDataTypeFor(pointIO);
        }
        noSockets[index].Name = string.Format("{0}{1}{2}", proto, type, offset);
    }
}
