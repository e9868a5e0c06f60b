using Xunit;
using Belbeno.Oik.Tm.Helpers;

namespace Belbeno.Oik.Tests;

[Collection("TmServer")]
public class TmServerTaskTests(TmServerFixture server)
{
    [Fact]
    public void Task_StopsOnTheServersStopEvent()
    {
        var (_, stopEvent) = Tms.RegisterOikTaskProcess();
        Tms.SetUserCredentials("", "");
        var cid = Tms.ConnectExplicit(".", "TMS", "ReportGenerator", Tms.EmptyTmCallbackDelegate, nint.Zero);
        Assert.False(Tms.StopEventSignalDuringWait(stopEvent, 50));

        Assert.Equal(1, server.Server.StopTask("ReportGenerator"));

        Assert.True(Tms.StopEventSignalDuringWait(stopEvent, 5000));
        Tms.Disconnect(cid);
    }
}

[Collection("TmServer")]
public class TmServerLicenceTests(TmServerFixture server)
{
    [Fact]
    public void Client_IsNotLicensed_ByAServerThatHasNoLicence()
    {
        var cid = server.Connect("operator", "op", "Client");
        Assert.True(Tms.IsConnected(cid), Tms.GetConnectionErrorText(cid));

        Assert.False(Tms.IsClientLicensed(cid));
        Tms.Disconnect(cid);
    }
}
