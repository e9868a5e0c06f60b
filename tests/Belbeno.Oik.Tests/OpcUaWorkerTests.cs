using Xunit;
using System.Diagnostics;
using System.Text;
using Opc.Ua;
using Opc.Ua.Server;
using TmServer;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The OPC UA client task as its start line runs it (a process of its own: its stop event is the process's), its
/// configuration downloaded from the TM server stand-in, against the OPC UA server stand-in: node values reach
/// their TM points, by subscription and by polling, with their quality; the server's stop request ends it.
/// </summary>
[Collection("TmServer")]
public class OpcUaWorkerTests(TmServerFixture server)
{
    private const string Nodes = """
        {
          "namespaces": [ "http://opcfoundation.org/UA/", "urn:test", "urn:test:plant" ],
          "nodes": [
            { "nodeId": "ns=2;s=Q1", "path": "/Objects/2:Plant/2:Q1", "type": "Boolean", "value": true },
            { "nodeId": "ns=2;s=Ia", "path": "/Objects/2:Plant/2:Ia", "type": "Double", "value": 17.25 }
          ]
        }
        """;

    private TmPoint Point(string type, int point)
    {
        lock (server.Server.Store.Lock)
            return server.Server.Store.Find(type, 1, 2, point);
    }

    private static bool WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100; i++)
        {
            if (condition()) return true;
            Thread.Sleep(100);
        }
        return false;
    }

    [Fact]
    public void NodeValues_ReachTheirTmPoints()
    {
        var nodesPath = Path.Combine(Path.GetTempPath(), $"opcua-nodes-{Guid.NewGuid():N}.json");
        File.WriteAllText(nodesPath, Nodes);
        using var opc = new UaServerHost(UaNodeStore.Load(nodesPath), 0);
        opc.Start();
        server.Server.Store.TaskConfigs["Belbeno.Oik.OpcUaCli:7"] = $"""
            <config>
              <opcua opcAddr="opc.tcp://plant-server:{opc.Port}" opcPollPeriod="200" opcReportedPeriod="0">
                <reported name="/Objects/2:Plant/2:Q1" tma="#TC1:2:3" />
                <polled name="/Objects/2:Plant/2:Ia" tma="#TT1:2:4" />
              </opcua>
            </config>
            """;
        lock (server.Server.Store.Lock)
        {
            Point("status", 3).Value = 0;
            Point("analog", 4).Value = 0;
        }

        var output = new StringBuilder();
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var arg in new[] { "Belbeno.Oik.OpcUaClient.dll", "--host", ".", "--server", "TMS", "--config-index", "7" })
            start.ArgumentList.Add(arg);
        using var task = Process.Start(start)!;
        task.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        task.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        task.BeginOutputReadLine();
        task.BeginErrorReadLine();
        try
        {
            // subscribed and polled values
            Assert.True(WaitFor(() => Point("status", 3).Value == 1 && Point("analog", 4).Value == 17.25), output.ToString());
            Assert.Equal(0u, Point("analog", 4).Flags & TmStore.FlagUnreliable);

            // a change is reported with its source time; a polled value is read again
            opc.SetValue("ns=2;s=Q1", "false", StatusCodes.Good);
            opc.SetValue("ns=2;s=Ia", "18.5", StatusCodes.UncertainLastUsableValue);
            Assert.True(WaitFor(() => Point("status", 3).Value == 0), output.ToString());
            var sourceTime = opc.Store.Find("ns=2;s=Q1").SourceTimestamp;
            Assert.True(Math.Abs((Point("status", 3).Time - sourceTime).TotalMilliseconds) < 1, output.ToString());
            Assert.True(WaitFor(() => Point("analog", 4).Value == 18.5), output.ToString());
            Assert.NotEqual(0u, Point("analog", 4).Flags & TmStore.FlagUnreliable);

            // a lost server is reconnected
            opc.DropConnections();
            opc.SetValue("ns=2;s=Q1", "true", StatusCodes.Good);
            Assert.True(WaitFor(() => Point("status", 3).Value == 1), output.ToString());

            // the server's stop request ends the task
            server.Server.StopTask("Belbeno.Oik.OpcUaCli");
            Assert.True(task.WaitForExit(15000), output.ToString());
            Assert.Equal(0, task.ExitCode);
        }
        finally
        {
            if (!task.HasExited)
                task.Kill();
            File.Delete(nodesPath);
        }
    }
}
