/*
 * Logix5000 variant: names its proxy and connects with the "logix" protocol.
 */
using XmlWriter = System.Xml.XmlWriter;

public class AllenBradleyLogix5000Driver : AllenBradleyDriver
{
    public override string DriverName
    {
        get { return "AllenBradleyLogix5000"; }
    }
    protected override void Awake()
    {
        base.Awake();
        proxyName = "allen_bradley_logix5000";
    }

    protected override void DoConnect()
    {
        client.Connect(IPAddress, CIPPath, "logix");
    }
}
