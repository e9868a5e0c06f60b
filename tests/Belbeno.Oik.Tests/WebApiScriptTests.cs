using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The web API's telecontrol script check against the TM server stand-in's interlocking: the test seed's switch
/// 1:2:3 may be switched only while its earthing switch 1:2:5 is off.
/// </summary>
[Collection("TmServer")]
public class WebApiScriptTests(TmServerFixture server, WebApiHost host) : IClassFixture<WebApiHost>
{
    [Fact]
    public async Task TelecontrolScript_ReportsTheConditionNotMet_ThenMetAfterTheValueChanges()
    {
        var client = await host.SignIn("operator", "op");
        var earth = server.Server.Store.Find("status", 1, 2, 5);

        lock (server.Server.Store.Lock) earth.Value = 1;
        var refused = await WebApiHost.GetJson(client, "/api/actions/telecontrol-script?s=1:2:3&cmd=On");
        lock (server.Server.Store.Lock) earth.Value = 0;
        var allowed = await WebApiHost.GetJson(client, "/api/actions/telecontrol-script?s=1:2:3&cmd=On");

        Assert.False((bool)refused["met"]);
        Assert.Equal("Заземляющий нож ЗН-1 = ОТКЛ", (string)refused["cond"]![0]!["t"]);
        Assert.False((bool)refused["cond"]![0]!["met"]);
        Assert.True((bool)allowed["met"]);
        Assert.True((bool)allowed["cond"]![0]!["met"]);
    }
}
