using System;
using System.Globalization;
using FactoryIO.RPC.OpcClient;

/// <summary>
/// Converts between the OPC client's own types and the messages of the OPC client host's service.
/// </summary>
public static class ProtobufConversions
{
    /// <summary>
    /// The host discovers OPC DA servers only.
    /// </summary>
    public static OPCServerID ToServerId(ServerInfo server)
    {
        return new OPCServerID
        {
            Name = server.Name,
            Url = server.Url,
            IsDA = true
        };
    }

    public static ItemInfo ToItemInfo(OPCItem item)
    {
        return new ItemInfo
        {
            Id = item.ID ?? string.Empty,
            DisplayName = item.DisplayName ?? string.Empty,
            DataType = (ItemDataType)item.DataType
        };
    }

    public static OPCItem ToOPCItem(ItemInfo item)
    {
        return new OPCItem
        {
            ID = item.Id,
            DisplayName = item.DisplayName,
            DataType = (OPCDataType)item.DataType
        };
    }

    /// <summary>
    /// Null gives a message with no value; a type with no field of its own is sent as text.
    /// </summary>
    public static ItemValue ToItemValue(object value)
    {
        switch (value)
        {
            case null:
                return new ItemValue();
            case bool b:
                return new ItemValue { BoolValue = b };
            case int i:
                return new ItemValue { IntValue = i };
            case float f:
                return new ItemValue { FloatValue = f };
            case double d:
                return new ItemValue { DoubleValue = d };
            case string s:
                return new ItemValue { StringValue = s };
            default:
                return new ItemValue { StringValue = Convert.ToString(value, CultureInfo.InvariantCulture) };
        }
    }

    public static object ToObject(ItemValue value)
    {
        switch (value.ValueCase)
        {
            case ItemValue.ValueOneofCase.BoolValue:
                return value.BoolValue;
            case ItemValue.ValueOneofCase.IntValue:
                return value.IntValue;
            case ItemValue.ValueOneofCase.FloatValue:
                return value.FloatValue;
            case ItemValue.ValueOneofCase.DoubleValue:
                return value.DoubleValue;
            case ItemValue.ValueOneofCase.StringValue:
                return value.StringValue;
            default:
                return null;
        }
    }
}
