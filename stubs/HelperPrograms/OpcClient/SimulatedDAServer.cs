// Stand-in for the OPC DA servers behind the OPC client host: one simulated server, found on this machine only,
// whose items are a table of values kept in this program. The connection's items are the items of the Connect
// request, and after a Browse the items it listed (the driver takes the browsed list as its items); UpdateIO writes
// the values given for them and returns each item's value, in that order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FactoryIO.RPC;
using FactoryIO.RPC.OpcClient;
using Grpc.Core;

class SimulatedDAServer : OpcClient.OpcClientBase
{
    const string ServerName = "Simulated DA Server";
    const string ServerUrl = "Simulated.DAServer.1";

    class Item
    {
        public ItemInfo Info;
        public object Value;
    }

    static readonly Dictionary<ItemDataType, Type> ClrTypes = new Dictionary<ItemDataType, Type>
    {
        { ItemDataType.Boolean, typeof(bool) },
        { ItemDataType.Integer, typeof(int) },
        { ItemDataType.Float, typeof(float) },
        { ItemDataType.Double, typeof(double) },
        { ItemDataType.String, typeof(string) },
    };

    readonly List<Item> _table = new List<Item>();
    List<Item> _connected;

    public SimulatedDAServer()
    {
        foreach (ItemDataType type in ClrTypes.Keys)
        {
            for (int i = 1; i <= 2; i++)
            {
                string name = type + i.ToString(CultureInfo.InvariantCulture);
                _table.Add(new Item
                {
                    Info = new ItemInfo { Id = "Device1." + name, DisplayName = name, DataType = type },
                    Value = type == ItemDataType.String ? string.Empty : Activator.CreateInstance(ClrTypes[type])
                });
            }
        }
    }

    static RequestResult Ok() => new RequestResult { Success = true };

    static RequestResult Failed(string error) => new RequestResult { Success = false, ErrorMessage = error };

    public override Task<DiscoverServersResponse> DiscoverServers(DiscoverServersRequest request, ServerCallContext context)
    {
        string host = request.Url.Trim();
        var response = new DiscoverServersResponse();
        if (host.Length == 0 || host == "127.0.0.1" || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
            || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
        {
            response.Result = Ok();
            response.Servers.Add(new ServerInfo { Name = ServerName, Url = ServerUrl });
        }
        else
        {
            response.Result = Failed($"No OPC DA server found on '{host}'");
        }
        return Task.FromResult(response);
    }

    public override Task<RequestResult> Connect(ConnectRequest request, ServerCallContext context)
    {
        lock (_table)
        {
            if (!string.Equals(request.Url.Trim(), ServerUrl, StringComparison.OrdinalIgnoreCase))
                return Task.FromResult(Failed($"Server '{request.Url}' not found"));

            _connected = request.Items.Select(i => Find(i.Id) ?? new Item { Info = i }).ToList();
            return Task.FromResult(Ok());
        }
    }

    public override Task<RequestResult> Disconnect(Empty request, ServerCallContext context)
    {
        lock (_table)
            _connected = null;
        return Task.FromResult(Ok());
    }

    public override Task<BrowseItemsResponse> Browse(ItemFilter request, ServerCallContext context)
    {
        lock (_table)
        {
            var response = new BrowseItemsResponse();
            if (_connected == null)
            {
                response.Result = Failed("Not connected");
                return Task.FromResult(response);
            }

            _connected = _table
                .Where(i => i.Info.Id.StartsWith(request.StartsWith, StringComparison.OrdinalIgnoreCase)
                    && i.Info.Id.IndexOf(request.Contains, StringComparison.OrdinalIgnoreCase) >= 0)
                .Take(Math.Max(request.ItemLimit, 0))
                .ToList();
            response.Result = Ok();
            response.Items.AddRange(_connected.Select(i => i.Info));
            return Task.FromResult(response);
        }
    }

    public override Task<UpdateIOResponse> UpdateIO(UpdateIORequest request, ServerCallContext context)
    {
        lock (_table)
        {
            var response = new UpdateIOResponse();
            if (_connected == null)
            {
                response.Result = Failed("Not connected");
                return Task.FromResult(response);
            }

            for (int i = 0; i < _connected.Count; i++)
            {
                Item item = _connected[i];
                var status = new ItemStatus { Status = "Good", InputError = string.Empty, OutputError = string.Empty };
                if (!_table.Contains(item))
                {
                    status.Status = "Bad";
                    status.OutputError = $"Unknown item '{item.Info.Id}'";
                }
                else if (i < request.Items.Count && request.Items[i].ValueCase != ItemValue.ValueOneofCase.None)
                {
                    try
                    {
                        item.Value = Convert.ChangeType(ToObject(request.Items[i]), ClrTypes[item.Info.DataType], CultureInfo.InvariantCulture);
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                    {
                        status.InputError = e.Message;
                    }
                }
                response.Items.Add(ToItemValue(item.Value));
                response.Status.Add(status);
            }
            response.Result = Ok();
            return Task.FromResult(response);
        }
    }

    Item Find(string id) => _table.FirstOrDefault(i => i.Info.Id == id);

    static object ToObject(ItemValue value)
    {
        switch (value.ValueCase)
        {
            case ItemValue.ValueOneofCase.BoolValue: return value.BoolValue;
            case ItemValue.ValueOneofCase.IntValue: return value.IntValue;
            case ItemValue.ValueOneofCase.FloatValue: return value.FloatValue;
            case ItemValue.ValueOneofCase.DoubleValue: return value.DoubleValue;
            default: return value.StringValue;
        }
    }

    static ItemValue ToItemValue(object value)
    {
        switch (value)
        {
            case bool b: return new ItemValue { BoolValue = b };
            case int i: return new ItemValue { IntValue = i };
            case float f: return new ItemValue { FloatValue = f };
            case double d: return new ItemValue { DoubleValue = d };
            case string s: return new ItemValue { StringValue = s };
            default: return new ItemValue();
        }
    }
}
