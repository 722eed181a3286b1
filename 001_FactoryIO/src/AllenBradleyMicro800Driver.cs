/*
 * Micro800 variant: names its proxy and connects with the "micro" protocol.
 */
using XmlWriter = System.Xml.XmlWriter;

public class AllenBradleyMicro800Driver : AllenBradleyDriver
{
    public override string DriverName
    {
        get { return "AllenBradleyMicro800"; }
    }
    protected override void Awake()
    {
        base.Awake();
        proxyName = "allen_bradley_micro800";
    }

    protected override void DoConnect()
    {
        client.Connect(IPAddress, CIPPath, "micro");
    }
}
