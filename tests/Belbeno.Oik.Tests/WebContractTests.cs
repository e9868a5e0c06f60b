using System.Net;
using System.Text;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.EndpointModels.Events;
using Belbeno.Oik.Web.Shared.EndpointModels.TmTree;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The shared contract: a client descriptor's request, sent as the web client sends it (a POST of
/// its JSON to its URI), reaches the API's handler with its fields, and its response reads the
/// API's answer.
/// </summary>
[Collection("TmServer")]
public class WebContractTests : IClassFixture<WebApiHost>
{
    private readonly WebApiHost _host;

    public WebContractTests(TmServerFixture server, WebApiHost host)
    {
        _host = host;
    }

    private static async Task<(HttpStatusCode, string)> Send(HttpClient client, Endpoint endpoint, string content)
    {
        var response = await client.PostAsync(endpoint.RequestUri, new StringContent(content ?? "", Encoding.UTF8, "application/json"));
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Ack_OfCommaJoinedAddresses_IsDone()
    {
        var client = await _host.SignIn("operator", "op");
        var data = new AckData { Request = new AckRequest { Statuses = "1:2:3" } };

        var (status, _) = await Send(client, data, data.GetRequestContent());

        Assert.Equal(HttpStatusCode.OK, status);
    }

    [Fact]
    public async Task TmTreeStatuses_GiveTheirPoints()
    {
        var client = await _host.SignIn("operator", "op");
        var data = new TmStatusesData { Request = new TmStatusesRequest { ChannelId = 1, RtuId = 2 } };

        var (status, content) = await Send(client, data, data.GetRequestContent());
        data.SetResponseContent(content);

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains(data.Response.Statuses, s => s.TmAddrPoint == 3 && s.Name == "Выключатель В-1");
    }

    [Fact]
    public async Task EventsArchive_OfTheFilter_CountsItsEvents()
    {
        var elix = new byte[16];
        Random.Shared.NextBytes(elix);
        await WebApiHost.Sql(
            "INSERT INTO oik_event_log_elix (elix, update_time, rec_type, rec_type_name, rec_state, rec_text, name, tma_str) " +
            "VALUES (@elix, @time, 1, @typeName, 0, @text, @text, '1:2:3')",
            ("elix", elix), ("time", new DateTime(2002, 3, 4, 5, 6, 7)), ("typeName", "Изменение состояния"), ("text", "Событие контракта"));
        try
        {
            var client = await _host.SignIn("operator", "op");
            var data = new EventsArchiveData
            {
                Request = new EventsArchiveRequest
                {
                    StartTime = new DateTime(2002, 3, 4), EndTime = new DateTime(2002, 3, 5), Types = 0xFFFF, Importances = 0xF
                }
            };

            var (status, content) = await Send(client, data, data.GetRequestContent());
            data.SetResponseContent(content);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("Событие контракта", content);
            Assert.Equal(data.Response.Events.Count, data.Response.Count);
            Assert.True(data.Response.TotalCount >= data.Response.Count && data.Response.Count > 0);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_event_log_elix WHERE elix = @elix", ("elix", elix));
        }
    }
}
