using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UaClientStack;
using UnityEngine;

/// <summary>
/// OPC client for OPC UA servers, with the session, timeout, certificate and user settings of its connection.
/// </summary>
public class UAClient : OPCClient
{
    static readonly Dictionary<OPCDataType, Type> ValueTypes = new Dictionary<OPCDataType, Type>
    {
        { OPCDataType.Boolean, typeof(bool) },
        { OPCDataType.Integer, typeof(int) },
        { OPCDataType.Float, typeof(float) },
        { OPCDataType.Double, typeof(double) },
        { OPCDataType.String, typeof(string) },
    };

    private Session _session;
    private OPCItem[] _items;

    public UAClient(string filesPath)
    {
        string pkiPath = Path.Combine(filesPath, "OPC UA", "pki");

        SessionName = ApplicationName;
        AppCertificatesPath = Path.Combine(pkiPath, "own");
        RejectedCertificatesPath = Path.Combine(pkiPath, "rejected");
        TrustedIssuerCertificatesPath = Path.Combine(pkiPath, "issuer");
        TrustedPeerCertificatesPath = Path.Combine(pkiPath, "trusted");
        CertificatePath = string.Empty;
        Username = string.Empty;
        Password = string.Empty;
        UserIdentityCertificatePath = string.Empty;
    }

    public string ApplicationName => Application.productName + " OPC UA Client";

    public string SessionName { get; set; }

    /// <summary>Milliseconds.</summary>
    public int SessionTimeout { get; set; } = 60000;

    /// <summary>Milliseconds.</summary>
    public int OperationTimeout { get; set; } = 15000;

    /// <summary>Milliseconds.</summary>
    public int DisconnectTimeout { get; set; } = 2000;

    /// <summary>Milliseconds.</summary>
    public int ReconnectTimeout { get; set; } = 10000;

    public string AppCertificatesPath { get; set; }

    public string RejectedCertificatesPath { get; set; }

    public string TrustedIssuerCertificatesPath { get; set; }

    public string TrustedPeerCertificatesPath { get; set; }

    public string CertificatePath { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }

    public string UserIdentityCertificatePath { get; set; }

    public OPCServerID[] DiscoverUAServers(string url)
    {
        // An empty address names no discovery endpoint, so no UA server is asked.
        if (string.IsNullOrEmpty(url))
            return Array.Empty<OPCServerID>();

        return DiscoveryClient.FindServers(url)
            .Select(s => new OPCServerID { Name = s.ApplicationName, Url = s.EndpointUrl, IsDA = false })
            .ToArray();
    }

    public override void Connect(string url, OPCItem[] items)
    {
        if (Connected)
            Disconnect();

        // The certificate folders are handed to the stack as they are.
        _session = Session.Open(url, new SessionSettings
        {
            ApplicationName = ApplicationName,
            SessionName = SessionName,
            SessionTimeout = SessionTimeout,
            OperationTimeout = OperationTimeout,
            UserName = Username,
            Password = Password,
            OwnCertificateStore = AppCertificatesPath,
            RejectedCertificateStore = RejectedCertificatesPath,
            TrustedIssuerStore = TrustedIssuerCertificatesPath,
            TrustedPeerStore = TrustedPeerCertificatesPath
        });
        _items = items;

        Connected = true;
    }

    public override void Disconnect()
    {
        if (!Connected)
            return;

        _session.Close();
        _session = null;

        Connected = false;
    }

    public override List<OPCItem> Browse(string startWithFilter, string containsFilter, int maxItemCount)
    {
        if (!Connected)
            return null;

        // The browsed variables become the session's items, as the driver takes the list as its items.
        _items = _session.Browse()
            .Where(v => v.BrowseName.StartsWith(startWithFilter ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && v.BrowseName.IndexOf(containsFilter ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0)
            .Take(Math.Max(maxItemCount, 0))
            .Select(v => new OPCItem { ID = v.NodeId, DisplayName = v.BrowseName, DataType = ToOPCDataType(v.DataType) })
            .ToArray();

        return _items.ToList();
    }

    public override OPCUpdateResponse UpdateIO(OPCUpdateRequest request)
    {
        if (!Connected)
            return new OPCUpdateResponse(0);

        var response = new OPCUpdateResponse(_items.Length);

        // Each given value is written as the item's data type; an item of undefined type gets the value as it is.
        var written = new List<int>();
        var values = new List<object>();
        for (int i = 0; i < _items.Length && i < request.Size; i++)
        {
            if (request.Values[i] == null)
                continue;

            try
            {
                values.Add(ValueTypes.TryGetValue(_items[i].DataType, out Type type)
                    ? Convert.ChangeType(request.Values[i], type, CultureInfo.InvariantCulture)
                    : request.Values[i]);
                written.Add(i);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                response.InputErrors[i] = e.Message;
            }
        }

        StatusCode[] writeResults = _session.Write(written.Select(i => _items[i].ID).ToArray(), values.ToArray());
        for (int j = 0; j < written.Count; j++)
        {
            if (writeResults[j] != StatusCode.Good)
                response.InputErrors[written[j]] = writeResults[j].ToString();
        }

        DataValue[] read = _session.Read(_items.Select(i => i.ID).ToArray());
        for (int i = 0; i < read.Length; i++)
        {
            response.Values[i] = read[i].Value;
            response.Status[i] = read[i].StatusCode.ToString();
            if (read[i].StatusCode != StatusCode.Good)
                response.OutputErrors[i] = read[i].StatusCode.ToString();
        }

        return response;
    }

    private static OPCDataType ToOPCDataType(BuiltInType type)
    {
        switch (type)
        {
            case BuiltInType.Boolean:
                return OPCDataType.Boolean;
            case BuiltInType.Int32:
                return OPCDataType.Integer;
            case BuiltInType.Float:
                return OPCDataType.Float;
            case BuiltInType.Double:
                return OPCDataType.Double;
            case BuiltInType.String:
                return OPCDataType.String;
            default:
                return OPCDataType.Undefined;
        }
    }
}
