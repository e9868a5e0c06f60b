using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The web admin's Delta trace through the Tm library's DeltaApi against the TM server stand-in.
/// </summary>
[Collection("TmServer")]
public class WebadminCfsTests(TmServerFixture server)
{
    [Fact]
    public async Task Delta_TracesTheChangesOfAComponent()
    {
        var received = new List<string>();
        TmNativeCallback callback = (size, buffer, _) =>
        {
            var bytes = new byte[size];
            Marshal.Copy(buffer, bytes, 0, size);
            lock (received) received.Add(Encoding.UTF8.GetString(bytes));
        };
        var delta = Tms.DeltaConnect(Tms.EncodeCredentials("127.0.0.1", "admin", "adm"), "dnt$TMS", "<Oik-Webadmin>", callback, IntPtr.Zero);
        var api = new DeltaApi();
        api.SetCid(delta);
        var writer = server.Connect("operator", "op");
        try
        {
            var component = Assert.Single(await api.GetComponents());
            await Assert.ThrowsAnyAsync<TmNativeException>(() => api.TraceComponent(component, DeltaTraceTypes.Logical));
            await api.RegisterTracer();
            await api.TraceComponent(component, DeltaTraceTypes.Logical);
            var tms = new TmsApi();
            tms.SetCid(writer);
            var value = await tms.GetAnalog(1, 2, 4);
            await tms.SetAnalog(1, 2, 4, value + 1);
            for (var i = 0; i < 50 && received.Count == 0; i++) await Task.Delay(100);
            lock (received) Assert.Contains(received, m => m.StartsWith("TR4;") && m.Contains("Delta::Канал 1 КП 2"));
            await api.StopTrace();
            await api.UnRegisterTracer();
            // the change leaves the time window of the other tests' event checks
            await Task.Delay(1100);
        }
        finally
        {
            Tms.Disconnect(writer);
            Tms.Disconnect(delta);
        }
    }
}
