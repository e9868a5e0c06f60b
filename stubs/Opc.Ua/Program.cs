// Part of the OPC UA stack stand-in: starts the stand-in OPC UA server on 127.0.0.1. Port: --port N, else the
// environment variable OPCUA_PORT, else 4840. Nodes: --nodes PATH, else OPCUA_NODES, else nodes.json beside the
// program. Console: "set <nodeId> <value> [status]" changes a value (status: Good, Bad, UncertainLastUsableValue...).

using Opc.Ua;
using Opc.Ua.Server;

var port = int.TryParse(Environment.GetEnvironmentVariable("OPCUA_PORT"), out var envPort) ? envPort : 4840;
var nodesPath = Environment.GetEnvironmentVariable("OPCUA_NODES") ?? Path.Combine(AppContext.BaseDirectory, "nodes.json");
for (var i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--port") port = int.Parse(args[++i]);
    else if (args[i] == "--nodes") nodesPath = args[++i];
}

using var host = new UaServerHost(UaNodeStore.Load(nodesPath), port);
host.Start();
Console.WriteLine($"OPC UA server stand-in on opc.tcp://127.0.0.1:{host.Port}, {host.Store.Nodes.Count} nodes from {nodesPath}");

var exit = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    exit.Set();
};
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length is < 3 or > 4 || parts[0] != "set") continue;
        try
        {
            host.SetValue(parts[1], parts[2], UaNodeStore.ParseStatus(parts.ElementAtOrDefault(3)));
            Console.WriteLine($"{parts[1]} = {parts[2]}");
        }
        catch (Exception e) when (e is ServiceResultException or FormatException or OverflowException)
        {
            Console.WriteLine(e.Message);
        }
    }
}) { IsBackground = true }.Start();
exit.Wait();
