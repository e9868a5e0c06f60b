using System.Net;
using System.Net.Http.Json;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// One short test a job group of the web API, through its HTTP pipeline, signed in as the test
/// seed's operator against the TM server stand-in and the database.
/// </summary>
[Collection("TmServer")]
public class WebApiJobsTests : IClassFixture<WebApiHost>
{
    private readonly WebApiHost _host;

    public WebApiJobsTests(TmServerFixture server, WebApiHost host)
    {
        _host = host;
    }

    [Fact]
    public async Task SignIn_GivesTokenOfTheUserWithRights()
    {
        var client = await _host.SignIn("operator", "op");

        var user = await WebApiHost.GetJson(client, "/api/user");

        Assert.True((bool)user["isLoggedIn"]);
        Assert.Equal("operator", (string)user["n"]);
        var permissions = (Web.Shared.Models.UserPermissions)(ulong)user["p"];
        Assert.True(permissions.HasFlag(Web.Shared.Models.UserPermissions.Telecontrol));
        Assert.True(permissions.HasFlag(Web.Shared.Models.UserPermissions.Ack));
    }

    [Fact]
    public async Task TmTree_ListsChannelsRtusAndTags()
    {
        var client = await _host.SignIn("operator", "op");

        var channels = await WebApiHost.GetJson(client, "/api/tm-tree");
        var rtus = await WebApiHost.GetJson(client, "/api/tm-tree/1");
        var statuses = await WebApiHost.GetJson(client, "/api/tm-tree/1/2/s");
        var analogs = await WebApiHost.GetJson(client, "/api/tm-tree/1/2/a");

        Assert.Equal("ПС Тестовая", (string)channels["ch"]![0]!["n"]);
        Assert.Equal("КП 2", (string)rtus["rtu"]![0]!["n"]);
        Assert.Equal("Выключатель В-1", (string)statuses["s"]![0]!["n"]);
        Assert.Equal("Ia", (string)analogs["a"]![0]!["n"]);
    }

    [Fact]
    public async Task Lookups_FindTagsWithValuesAndInfo()
    {
        var client = await _host.SignIn("operator", "op");

        var analogs = await WebApiHost.GetJson(client, "/api/tm/lookup/analog");
        var info = await WebApiHost.GetJson(client, "/api/tm/info?a=1:2:4");

        var ia = analogs["a"]!.Single(a => (string)a["n"] == "Ia");
        Assert.Equal("А", (string)ia["u"]);
        Assert.Equal("Ia", (string)info["a"]![0]!["n"]);
    }

    [Fact]
    public async Task TagList_OfTheUser_IsListedWithItsValues()
    {
        var id = Guid.NewGuid();
        var tags = "{\"Statuses\":[" + new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Status, 1, 2, 3).ToInteger() +
                   "],\"Analogs\":[" + new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Analog, 1, 2, 4).ToInteger() + "]}";
        await WebApiHost.Sql("INSERT INTO oik_tmtag_list (id, name, ownerid, ispublic, tags) VALUES (@id, @name, 1, false, @tags::json)",
            ("id", id), ("name", "Список оператора"), ("tags", tags));
        try
        {
            var client = await _host.SignIn("operator", "op");

            var lists = await WebApiHost.GetJson(client, "/api/tm/lists");
            var list = await WebApiHost.GetJson(client, $"/api/tm/lists/{id}");

            Assert.Contains(lists["l"]!, l => (string)l["name"] == "Список оператора");
            Assert.Equal("Выключатель В-1", (string)list["s"]![0]!["n"]);
            Assert.Equal("Ia", (string)list["a"]![0]!["n"]);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_tmtag_list WHERE id = @id", ("id", id));
        }
    }

    [Fact]
    public async Task Alert_OffAndAcknowledged_IsListedThenRemoved()
    {
        var alertId = Guid.NewGuid().ToByteArray();
        await WebApiHost.Sql(
            "INSERT INTO oik_alerts (alert_id, importance, active, unack, on_time, name, tm_type, tma) " +
            "VALUES (@id, 2, false, false, now(), @name, 2, @tma)",
            ("id", alertId), ("name", "Тревога теста"), ("tma", (int)new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Analog, 1, 2, 4).ToInteger()));
        try
        {
            var client = await _host.SignIn("operator", "op");
            var before = await WebApiHost.GetJson(client, "/api/alerts");
            var alert = before["al"]!.Single(a => (string)a["n"] == "Тревога теста");

            var removed = await client.PostAsJsonAsync("/api/actions/remove-alert", new { id = alertId });
            var after = await WebApiHost.GetJson(client, "/api/alerts");

            Assert.Equal(Convert.ToBase64String(alertId), (string)alert["id"]);
            Assert.Equal(HttpStatusCode.OK, removed.StatusCode);
            Assert.DoesNotContain(after["al"]!, a => (string)a["n"] == "Тревога теста");
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_alerts WHERE alert_id = @id", ("id", alertId));
        }
    }

    [Fact]
    public async Task Ack_OfAStatus_IsDone()
    {
        var client = await _host.SignIn("operator", "op");

        var response = await client.PostAsJsonAsync("/api/actions/ack", new { s = new[] { "1:2:3" } });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task EventsArchive_ListsTheEventsOfTheRange()
    {
        var elix = new byte[16];
        Random.Shared.NextBytes(elix);
        var time = new DateTime(2001, 2, 3, 4, 5, 6);
        await WebApiHost.Sql(
            "INSERT INTO oik_event_log_elix (elix, update_time, rec_type, rec_type_name, rec_state, rec_text, name, tma_str) " +
            "VALUES (@elix, @time, 1, @typeName, 0, @text, @text, '1:2:3')",
            ("elix", elix), ("time", time), ("typeName", "Изменение состояния"), ("text", "Событие теста"));
        try
        {
            var client = await _host.SignIn("operator", "op");

            var archive = await WebApiHost.GetJson(client,
                "/api/events/archive?start=2001-02-03T00:00:00&end=2001-02-04T00:00:00");

            Assert.Contains(archive["ev"]!, e => e.ToString().Contains("Событие теста"));
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_event_log_elix WHERE elix = @elix", ("elix", elix));
        }
    }

    [Fact]
    public async Task Telecontrol_SwitchesTheStatus()
    {
        var client = await _host.SignIn("operator", "op");
        var before = (int)(await WebApiHost.GetJson(client, "/api/tm/values?s=1:2:3"))["s"]![0]!["s"]!;
        var command = before == 1 ? "Off" : "On";

        var response = await client.PostAsJsonAsync("/api/actions/telecontrol", new { s = "1:2:3", cmd = command });
        var after = (int)(await WebApiHost.GetJson(client, "/api/tm/values?s=1:2:3"))["s"]![0]!["s"]!;

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(1 - before, after);
    }

    [Fact]
    public async Task Documents_CatalogAndPdf_OfTheOwner()
    {
        var id = Guid.NewGuid();
        var pdf = Encoding.ASCII.GetBytes("%PDF-1.4 test");
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id, group_id) VALUES (@id, 6, @name, 1, NULL)",
            ("id", id), ("name", "Отчёт теста"));
        await WebApiHost.Sql("INSERT INTO oik_doc_pdf (id, content) VALUES (@id, @content)", ("id", id), ("content", pdf));
        try
        {
            var client = await _host.SignIn("operator", "op");

            var catalog = await WebApiHost.GetJson(client, "/api/documents");
            var content = await client.GetByteArrayAsync($"/api/pdf/{id}.pdf");

            Assert.Contains(catalog["d"]!, d => (string)d["n"] == "Отчёт теста" && (int)d["typ"] == 6);
            Assert.Equal(pdf, content);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_doc_pdf WHERE id = @id", ("id", id));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", id));
        }
    }

    [Fact]
    public async Task PlacardTypes_AndTheirIcon()
    {
        var typeId = 900000 + Random.Shared.Next(1000);
        const string icon = "<svg xmlns=\"http://www.w3.org/2000/svg\"/>";
        await WebApiHost.Sql("INSERT INTO oik_placards_types (id, name, action, icon, priority) VALUES (@id, @name, 0, @icon, 1)",
            ("id", typeId), ("name", "Заземлено"), ("icon", Encoding.UTF8.GetBytes(icon)));
        try
        {
            var client = await _host.SignIn("operator", "op");

            var types = await WebApiHost.GetJson(client, "/api/placards/types");
            var svg = await client.GetAsync($"/api/placards/{typeId}.svg");

            Assert.Contains(types["pl"]!, t => t.ToString().Contains("Заземлено"));
            Assert.Equal("image/svg+xml", svg.Content.Headers.ContentType!.MediaType);
            Assert.Equal(icon, await svg.Content.ReadAsStringAsync());
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_placards_types WHERE id = @id", ("id", typeId));
        }
    }

    [Fact]
    public async Task PlanCharts_ListAndOne()
    {
        var id = Guid.NewGuid();
        await WebApiHost.Sql(
            "INSERT INTO oik_plan_charts (id, object_name, plan_tma, fact_tma, plan_step, fault_margin_upper, fault_margin_lower, nominal) " +
            "VALUES (@id, @name, @tma, @tma, 30, 5, 5, 100)",
            ("id", id), ("name", "Переток теста"), ("tma", (int)new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Analog, 1, 2, 4).ToInteger()));
        try
        {
            var client = await _host.SignIn("operator", "op");

            var list = await WebApiHost.GetJson(client, "/api/plan-charts");
            var chart = await WebApiHost.GetJson(client, $"/api/plan-charts/{id}");

            Assert.Contains(list["pc"]!, c => (string)c["n"] == "Переток теста");
            Assert.Equal("Переток теста", (string)chart["n"]);
            Assert.Equal(30, (int)chart["stp"]);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_plan_charts WHERE id = @id", ("id", id));
        }
    }

    [Fact]
    public async Task Server_NamesTheTmServerAndItsTime()
    {
        var client = await _host.SignIn("operator", "op");

        var server = await WebApiHost.GetJson(client, "/api/server");
        var time = await WebApiHost.GetJson(client, "/api/server/time");

        Assert.Equal("TMS", (string)server["server"]);
        Assert.True((bool)server["isOnline"]);
        Assert.InRange((DateTime)time["time"]!, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
    }

    [Fact]
    public async Task WebClient_IsServed_WithFallbackToIndex()
    {
        var client = _host.CreateClient();

        var page = await client.GetStringAsync("/tm-tree");

        Assert.Contains("_framework/blazor.webassembly.js", page);
    }

    [Fact]
    public async Task ClientCall_PostWithItsRequestAsBody_IsAnsweredByTheQuery()
    {
        var client = await _host.SignIn("operator", "op");
        var data = new Web.Shared.EndpointModels.Tm.TmValuesData
        {
            Request = new Web.Shared.EndpointModels.Tm.TmValuesRequest { Statuses = "1:2:3", Analogs = "1:2:4" }
        };

        var response = await client.PostAsync(data.GetUrl(),
            new StringContent(data.GetRequestContent(), Encoding.UTF8, "application/json"));
        var json = JObject.Parse(await response.Content.ReadAsStringAsync());

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Single(json["s"]!);
        Assert.Single(json["a"]!);
    }

    [Fact]
    public async Task Settings_OfTheUser_AndTheTreeForTheBrowser()
    {
        await WebApiHost.Sql("INSERT INTO oik_user (userid, json2) VALUES (1, @json) ON CONFLICT (userid) DO UPDATE SET json2 = @json",
            ("json", "{\"ThemeId\":2}"));
        try
        {
            var client = await _host.SignIn("operator", "op");

            var settings = await client.GetStringAsync("/api/settings/user");
            var tree = await WebApiHost.GetJson(client, "/api/tm-tree/ch-and-rtu");

            Assert.Equal("{\"ThemeId\":2}", settings);
            Assert.Equal(2, (int)tree["rtu"]![0]!["id"]);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_user WHERE userid = 1");
        }
    }
}
