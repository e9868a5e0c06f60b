/*
 * Holds settings shared by one client run: account and pipe target, OPC UA endpoint and login,
 * configuration path, the OPC UA application instance, and a language switch that selects message
 * text.
 */
#region

using System.Net.Sockets;
using System.Security.Principal;
using Belbeno.Oik.Tm.Helpers;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;

#endregion

namespace Belbeno.Oik.OpcUaClient;

public class Infrastructure
{
    public const string ApplicationName = "Belbeno.Oik.OpcUaCli";
    public const string TraceName = "OpcUaClient";
    public const string TraceComment = @"<Belbeno.Oik.OpcUaClient>";
    public int ConfigIndex;

    public string Password { get; set; } = "";
    public string UserName { get; set; } = "";
    public string MachineName { get; set; } = ".";
    public string PipeName { get; set; } = "";

    public nint StopEventHandle;

    public string OpcUrl { get; set; } = "";
    public string OpcUser { get; set; } = "";
    public string OpcPwd { get; set; } = "";
    public string ConfigPath { get; set; } = "";

    public ApplicationInstance Application;
    public bool Russian = false;
    /// <summary>
    /// Chooses by Russian alone, so LocStr("Open", "Otkryt") returns "Open" until Russian is set
    /// true.
    /// </summary>
    public string LocStr(string eng, string rus) => Russian ? rus : eng;
}
