using Xunit;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tests;

[Collection("TmServer")]
public class TmServerValuesTests(TmServerFixture server)
{
    private TmsApi Api(string user, string password)
    {
        var api = new TmsApi();
        api.SetCid(server.Connect(user, password));
        return api;
    }

    [Fact]
    public async Task SetStatusAndAnalog_AreReadBack()
    {
        var api = Api("operator", "op");

        Assert.True(await api.SetStatus(1, 2, 3, 1));
        Assert.True(await api.SetAnalog(1, 2, 4, 42.5f));

        Assert.Equal(1, await api.GetStatus(1, 2, 3));
        Assert.Equal(42.5f, await api.GetAnalog(1, 2, 4));
        var status = new TmStatus(1, 2, 3);
        await api.UpdateTagProperties(status);
        Assert.Equal("Выключатель В-1", status.Name);
        Assert.True(status.IsOn);
        Assert.True(status.HasTelecontrol);
    }

    [Fact]
    public async Task Telecontrol_WithoutTheRight_IsRefused()
    {
        var viewer = Api("viewer", "v");
        var status = new TmStatus(1, 2, 3);
        await viewer.UpdateStatusExplicitly(status);

        Assert.Equal(TmTelecontrolResult.Failure, await viewer.TelecontrolExplicitly(status, status.IsOn ? 0 : 1));
        Assert.Equal(status.Status, await viewer.GetStatus(1, 2, 3));

        var operatorApi = Api("operator", "op");
        Assert.Equal(TmTelecontrolResult.ControlSuccess, await operatorApi.TelecontrolExplicitly(status, status.IsOn ? 0 : 1));
        Assert.NotEqual(status.Status, await operatorApi.GetStatus(1, 2, 3));
    }

    [Fact]
    public async Task ValueChange_IsRecordedAsAnEvent()
    {
        var api = Api("operator", "op");
        var start = DateTime.Now.AddSeconds(-1);
        Assert.True(await api.SetAnalog(1, 2, 4, 77f));

        var filter = new TmEventFilter(start, DateTime.Now.AddSeconds(1));
        filter.AddTmAddr(new TmAddr(TmType.Analog, 1, 2, 4));
        var events = await api.GetEventsArchive(filter);

        var ev = Assert.Single(events);
        Assert.Equal(TmEventTypes.ManualAnalogSet, ev.Type);
        Assert.Equal("Ia", ev.Text);
        Assert.Equal("operator", ev.Username);
        var history = await api.GetAnalogRetroEx(new TmAnalog(1, 2, 4), new TmAnalogRetroFilter(start, DateTime.Now.AddSeconds(1)));
        Assert.Equal(77f, history.Last().Value);
    }
}
