/*
 * Labels the sockets of the LOGO TCP panel. Bit inputs always map to V memory. The two
 * write_*_to_variable_memory switches decide whether outputs are named as V memory or as 1-based Q
 * and AQ outputs. Numeric points are always 16-bit words placed two bytes apart.
 */
using UnityEngine;
using FactoryIO.Scripting;

public abstract class SiemensLOGOBaseContentsNG : SiemensContentsNG
{
    protected SiemensLOGOProxy siemensTCPLOGOProxy;

    protected override void Awake()
    {
        // siemensTCPLOGOProxy must already be set by the subclass, as SiemensLOGOContentsNG.Awake
        // does.
        siemensProxy = siemensTCPLOGOProxy;
        base.Awake();
    }

    protected override void SetBitInputSocketName(int index)
    {
        biSockets[index].Name = string.Format("V{0}.{1}", siemensTCPLOGOProxy.bit_input_offset + (index / 8), index % 8);
    }

    protected override void SetBitOutputSocketName(int index)
    {
        if (siemensTCPLOGOProxy.write_discrete_to_variable_memory) {
            boSockets[index].Name = string.Format("V{0}.{1}", siemensTCPLOGOProxy.bit_output_offset + (index / 8), index % 8);
        }
        else {
            // Outputs are numbered from 1: bit_output_offset 0 with index 0 gives Q1.
            boSockets[index].Name = string.Format("Q{0}", siemensTCPLOGOProxy.bit_output_offset + index + 1);
        }
    }

    protected override void SetNumericInputSocketName(int index, PointIO pointIO)
    {
        // Offset 0 with index 3 gives VW6 (INT); the attached point does not change the label.
        int offset = siemensProxy.numeric_input_offset + (index * 2);
        niSockets[index].Name = string.Format("VW{0} (INT)", offset);
    }

    protected override void SetNumericOutputSocketName(int index, PointIO pointIO)
    {
        if (siemensTCPLOGOProxy.write_numeric_to_variable_memory) {
            int offset = siemensProxy.numeric_output_offset + (index * 2);
            noSockets[index].Name = string.Format("(INT) VW{0}", offset);
        }
        else {
            noSockets[index].Name = string.Format("(INT) AQ{0}", siemensProxy.numeric_output_offset + index + 1);
        }
    }
}

public class SiemensLOGOContentsNG : SiemensLOGOBaseContentsNG
{
    protected override void Awake()
    {
        siemensTCPLOGOProxy = new SiemensLOGOProxy(DriverManager.Instance.SiemensLOGOTCPDriver);
        base.Awake();
    }
}
