/*
 * Runs an OPC client as a separate local process and forwards OPC discovery, connect, browse and
 * I/O update calls to it over gRPC on the loopback address. Startup finds a free port starting at
 * 50052, builds the channel and client for it, launches the host with that port and launches it
 * again from the Exited handler while _hostKeepAlive is set. Each public call first starts the
 * host if keep-alive is off and the process or channel reference is null. It then turns its
 * arguments into protobuf messages and throws the response's error message when the success flag
 * is false. RPC failures go through HandleRPCException, which marks the client disconnected and
 * tears down the channel and process before the exception reaches the caller.
 */
using System;
using Cysharp.Threading.Tasks;
using FactoryIO.RPC;
using FactoryIO.RPC.OpcClient;
using Grpc.Core;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

public class DAClient : OPCClient
{
    private const int DefaultPort = 50052;

    private readonly string _hostExecutablePath;
    private Process _host;
    private Channel _channel;
    private OpcClientClient _rpcClient;

    /// <summary>
    /// True while an exit of the host should start a new one; ShutdownHostAsync clears it.
    /// </summary>
    private bool _hostKeepAlive;

    public bool Debug { get; set; }

    public DAClient(string externalDriversFolder)
    {
        _hostExecutablePath = Path.Combine(externalDriversFolder, "OpcClient/fio-opcclient.exe");
    }

    public void Startup()
    {
        var port = NetworkUtils.GetAvailablePortStartingAt(DefaultPort);
        var arguments = $"--port {port}";

        if (Debug)
            arguments += " --debug";

        // The client targets the same port that is passed to the host on its command line.
        _channel = new Channel($"127.0.0.1:{port}", ChannelCredentials.Insecure);
        _rpcClient = new OpcClientClient(_channel);

        _hostKeepAlive = true;

        _host = Process.Start(_hostExecutablePath, arguments);

        // The compare-exchange clears _host only if it still holds the process that exited, so a
        // process already started by another path is not dropped.
        _host.Exited += (sender, __) => { Interlocked.CompareExchange(ref _host, null, (Process)sender); if (_hostKeepAlive) Startup(); };
        // Exited is raised only after this is set.
        _host.EnableRaisingEvents = true;

        ChildProcessTracker.AddProcess(_host);
    }

    public async void ShutdownHostAsync()
    {
        // Cleared first, so that killing the host below does not make the Exited handler start it
        // again.
        _hostKeepAlive = false;

        if (Connected)
            await DisconnectAsync();

        // Not awaited: this method returns before the channel shutdown and kill finish.
        DoShutdownAsync();
    }

    private async void DoShutdownAsync()
    {
        // The fields are copied so that the final clear only resets them if nothing replaced them
        // in the meantime.
        var host = _host;
        var channel = _channel;

        try
        {
            if (channel != null)
                await channel.ShutdownAsync();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e.Message);
        }
        finally
        {
            // Inside finally, so the host is killed even when the channel shutdown throws.
            if (host != null && !host.HasExited)
                host.Kill();

            Interlocked.CompareExchange(ref _host, null, host);
            Interlocked.CompareExchange(ref _channel, null, channel);
        }
    }

    public OPCServerID[] DiscoverDAServers(string url = "localhost")
    {
        if (!_hostKeepAlive && (_host == null || _channel == null))
            Startup();

        DiscoverServersResponse response = null;

        try
        {
            // A null url is sent as an empty string because protobuf string fields do not accept
            // null.
            response = _rpcClient.DiscoverServers(new DiscoverServersRequest() { Url = url ?? string.Empty });
        }
        catch (RpcException ex)
        {
            HandleRPCException(ex);
            // Reached only when HandleRPCException did not throw its own exception, so the
            // original RpcException propagates.
            throw;
        }

        // Failures reported by the host arrive in Result instead of as RPC errors.
        if (!response.Result.Success)
            throw new Exception(response.Result.ErrorMessage);

        return response.Servers.Select(s => ProtobufConversions.ToServerId(s)).ToArray();
    }

    public override void Connect(string url, OPCItem[] items)
    {
        if (!_hostKeepAlive && (_host == null || _channel == null))
            Startup();

        // An existing session is closed before the new connect request.
        if (Connected)
            Disconnect();

        RequestResult response = null;

        try
        {
            response = _rpcClient.Connect(new ConnectRequest()
            {
                Url = url ?? string.Empty,
                Items = { items.Select(i => ProtobufConversions.ToItemInfo(i)) }
            });
        }
        catch (RpcException ex)
        {
            HandleRPCException(ex);
            throw;
        }

        if (!response.Success)
            throw new Exception(response.ErrorMessage);

        // Set only after the host reports success; any throw above leaves it unchanged.
        Connected = true;
    }

    public override void Disconnect()
    {
        if (!_hostKeepAlive && (_host == null || _channel == null))
            Startup();

        if (!Connected)
            return;

        RequestResult response = null;

        try
        {
            response = _rpcClient.Disconnect(new Empty());
        }
        catch (RpcException ex)
        {
            HandleRPCException(ex);
            throw;
        }

        if (!response.Success)
            throw new Exception(response.ErrorMessage);

        Connected = false;
    }

    public override List<OPCItem> Browse(string startWithFilter, string containsFilter, int maxItemCount)
    {
        if (!_hostKeepAlive && (_host == null || _channel == null))
            Startup();

        // Returns null instead of throwing when no session is open.
        if (!Connected)
            return null;

        BrowseItemsResponse response = null;

        try
        {
            response = _rpcClient.Browse(new ItemFilter()
            {
                StartsWith = startWithFilter ?? string.Empty,
                Contains = containsFilter ?? string.Empty,
                ItemLimit = maxItemCount,
            });
        }
        catch (RpcException ex)
        {
            HandleRPCException(ex);
            throw;
        }

        if (!response.Result.Success)
            throw new Exception(response.Result.ErrorMessage);

        return response.Items.Select(i => ProtobufConversions.ToOPCItem(i)).ToList();
    }

    public override OPCUpdateResponse UpdateIO(OPCUpdateRequest opcRequest)
    {
        if (!_hostKeepAlive && (_host == null || _channel == null))
            Startup();

        // Returns an empty response with count 0 when no session is open.
        if(!Connected)
            return new OPCUpdateResponse(0);

        UpdateIOResponse response = null;

        try
        {
            response = _rpcClient.UpdateIO(new UpdateIORequest()
            {
                Items = { opcRequest.Values.Select(v => ProtobufConversions.ToItemValue(v)) }
            });
        }
        catch (RpcException ex)
        {
            HandleRPCException(ex);
            throw;
        }

        if (!response.Result.Success)
            throw new Exception(response.Result.ErrorMessage);

        // Values, Status and the error arrays are parallel by index, one entry per returned item.
        return new OPCUpdateResponse(response.Items.Count)
        {
            Values = response.Items.Select(i => ProtobufConversions.ToObject(i)).ToArray(),
            Status = response.Status.Select(s => s.Status).ToArray(),
            InputErrors = response.Status.Select(s => s.InputError).ToArray(),
            OutputErrors = response.Status.Select(s => s.OutputError).ToArray()
        };
    }

    /// <summary>
    /// Marks the client disconnected and starts tearing down the channel and host without waiting
    /// for it.
    /// </summary>
    private void HandleRPCException(RpcException ex)
    {
        Connected = false;
        DoShutdownAsync();

        // Unavailable and Unknown are replaced by a generic message; for other status codes this
        // returns and the caller rethrows the RpcException.
        if(ex.StatusCode == StatusCode.Unavailable || ex.StatusCode == StatusCode.Unknown)
            throw new Exception("OPC Client host unavailable");
    }
}
