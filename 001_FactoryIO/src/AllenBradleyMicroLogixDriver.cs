/*
 * MicroLogix variant. It picks the connect protocol from the PLC model and firmware flag,
 * defaulting to the 1400 model. It supplies file-style default tag prefixes and starts float and
 * int outputs at offset 4. Model and firmware are added to the command lines.
 */
using System.Text;

public class AllenBradleyMicroLogixDriver : AllenBradleyDriver
{
    public enum Model
    {
        Direct1100,
        Direct1400
    }

    public override string DriverName
    {
        get { return "AllenBradleyMicroLogix"; }
    }

    protected override void Awake()
    {
        base.Awake();
        proxyName = "allen_bradley_micrologix";
        PLCModel = Model.Direct1400;
        Firmware3OrEarlier = false;
    }

    /// <summary>
    /// Only a 1100 on firmware 3 or earlier uses "mlc1100". Every other case uses "mlc" with an
    /// extra false argument.
    /// </summary>
    protected override void DoConnect()
    {
        switch (PLCModel)
        {
            case Model.Direct1100:
                {
                    if (Firmware3OrEarlier)
                    {
                        client.Connect(IPAddress, CIPPath, "mlc1100");
                    }
                    else
                    {
                        client.Connect(IPAddress, CIPPath, "mlc", false);
                    }
                }
                break;

            case Model.Direct1400:
                client.Connect(IPAddress, CIPPath, "mlc", false);
                break;
        }
    }

    public override void ResetPointIOOffset()
    {
        base.ResetPointIOOffset();

        BitInputOffset  = 0;
        BitOutputOffset = 0;

        FloatInputOffset  = 0;
        // Inputs and outputs share the F8: and N7: default prefixes, so inputs start at 0 and
        // outputs at 4.
        FloatOutputOffset = 4;

        IntInputOffset  = 0;
        IntOutputOffset = 4;
    }

    public override void ToCommandLines(StringBuilder sb)
    {
        base.ToCommandLines(sb);
        // The cast writes 0 for Direct1100 and 1 for Direct1400.
        sb.AppendLine(string.Format("drivers.{0}.plc_model = {1}", proxyName, (int)PLCModel));
        sb.AppendLine(string.Format("drivers.{0}.firmware_3_or_earlier = {1}", proxyName, Firmware3OrEarlier));
    }

    public Model PLCModel { get; set; }

    public bool Firmware3OrEarlier { get; set; }

    protected override string DefaultBitInputPrefix
    {
        get { return "B3:"; }
    }

    protected override string DefaultBitOutputPrefix
    {
        get { return "O:0."; }
    }

    protected override string DefaultFloatInputPrefix
    {
        get { return "F8:"; }
    }

    protected override string DefaultFloatOutputPrefix
    {
        get { return "F8:"; }
    }

    protected override string DefaultIntInputPrefix
    {
        get { return "N7:"; }
    }

    protected override string DefaultIntOutputPrefix
    {
        get { return "N7:"; }
    }
}
