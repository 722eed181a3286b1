// Stand-in for the OPC UA client: no OPC UA stack is available to this build, so discovery finds no servers and a
// connection attempt fails with a message; the session and certificate settings are kept for the console and the
// saved configuration.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// OPC client for OPC UA servers, with the session, timeout, certificate and user settings of its connection.
/// </summary>
public class UAClient : OPCClient
{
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
        return Array.Empty<OPCServerID>();
    }

    public override void Connect(string url, OPCItem[] items)
    {
        throw new NotSupportedException($"OPC UA is not available: cannot connect to '{url}'.");
    }

    public override void Disconnect()
    {
        Connected = false;
    }

    public override List<OPCItem> Browse(string startWithFilter, string containsFilter, int maxItemCount)
    {
        return null;
    }

    public override OPCUpdateResponse UpdateIO(OPCUpdateRequest request)
    {
        return new OPCUpdateResponse(0);
    }
}
