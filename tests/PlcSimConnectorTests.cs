using Dorrerix.PLCSIMPlusConnector;
using Xunit;

public class PlcSimConnectorTests
{
    [Fact]
    public void DisconnectResetsBothStartAddressesAndAnswersOk()
    {
        var connector = new PlcSimConnector { InputsStartAddr = 1000, OutputsStartAddr = 2000, IsConnected = true };
        bool? reported = null;
        connector.ConnectedChanged += (sender, e) => reported = e.IsConnected;

        Assert.Equal(ConnectorResult.Ok, connector.Disconnect());
        Assert.Equal(0UL, connector.InputsStartAddr);
        Assert.Equal(0UL, connector.OutputsStartAddr);
        Assert.False(connector.IsConnected);
        Assert.False(reported);
    }

    [Fact]
    public void ReadsAndWritesAreRefusedWhileNotConnectedOrPastTheImage()
    {
        var connector = new PlcSimConnector();

        Assert.Equal(ConnectorResult.NotConnected, connector.ReadOutputBytes(0, 4, out byte[] data));
        Assert.Equal(ConnectorResult.NotConnected, connector.WriteInputBytes(60, 4, new byte[4]));
        Assert.Equal(ConnectorResult.MaxEaAddressError, connector.ReadOutputBytes(60, 5, out data));
        Assert.Equal(ConnectorResult.MaxEaAddressError, connector.WriteInputBytes(PlcSimConnector.MaxEAAddress, 2, new byte[2]));
    }

    [Fact]
    public void ConnectWithoutItsInfoFileBesideTheLibraryIsRefused()
    {
        var connector = new PlcSimConnector();

        Assert.Equal(ConnectorResult.PlcSimAccessError, connector.Connect(System.Environment.ProcessId, PlcSimType.S71500, true, 100));
        Assert.False(connector.IsConnected);
    }
}
