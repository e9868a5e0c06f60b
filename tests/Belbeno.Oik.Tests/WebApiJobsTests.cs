using System.Net;
using System.Net.Http.Json;
using System.Text;
using Belbeno.Oik.Tm.Native.Interfaces;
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
        // "p" carries the permissions as one number, so the token is read as ulong and cast to the
        // flags enum. HasFlag tests each right on its own, so any other granted rights don't
        // change the result.
        var permissions = (Web.Shared.Models.UserPermissions)(ulong)user["p"];
        Assert.True(permissions.HasFlag(Web.Shared.Models.UserPermissions.Telecontrol));
        Assert.True(permissions.HasFlag(Web.Shared.Models.UserPermissions.Ack));
    }

    [Fact]
    public async Task TmTree_ListsChannelsRtusAndTags()
    {
        // A random value, rounded to one decimal and cast to float, means a value left over from
        // an earlier run can't pass, and the float compared at the end is the same float that was
        // sent.
        var value = (float)Math.Round(Random.Shared.NextDouble() * 100, 1);
        // The value is set before signing in and reading, so the tree read afterwards has to show
        // this value.
        Assert.True(await TmDataApiValuesTests.Api("operator", "op").SetAnalog(1, 2, 4, value));
        var client = await _host.SignIn("operator", "op");

        // The tree is walked level by level: the root lists channels, /1 the RTUs of channel 1,
        // and /1/2/s and /1/2/a the statuses and analogs of RTU 2 on channel 1.
        var channels = await WebApiHost.GetJson(client, "/api/tm-tree");
        var rtus = await WebApiHost.GetJson(client, "/api/tm-tree/1");
        var statuses = await WebApiHost.GetJson(client, "/api/tm-tree/1/2/s");
        var analogs = await WebApiHost.GetJson(client, "/api/tm-tree/1/2/a");

        // Every check takes the first entry of its level, so these names depend on the seed's
        // order.
        Assert.Equal("ПС Тестовая", (string)channels["ch"]![0]!["n"]);
        Assert.Equal("КП 2", (string)rtus["rtu"]![0]!["n"]);
        Assert.Equal("Выключатель В-1", (string)statuses["s"]![0]!["n"]);
        Assert.Equal("Ia", (string)analogs["a"]![0]!["n"]);
        Assert.Equal(value, (float)analogs["a"]![0]!["v"]);
        Assert.Equal("А", (string)analogs["a"]![0]!["u"]);
    }

    [Fact]
    public async Task Lookups_FindTagsWithValuesAndInfo()
    {
        var client = await _host.SignIn("operator", "op");

        var analogs = await WebApiHost.GetJson(client, "/api/tm/lookup/analog");
        // The info query names the analog as channel:rtu:point, which is the same tag 1:2:4 that
        // the lookup should return as Ia.
        var info = await WebApiHost.GetJson(client, "/api/tm/info?a=1:2:4");

        // Single fails when the lookup returns no analog named Ia or more than one.
        var ia = analogs["a"]!.Single(a => (string)a["n"] == "Ia");
        Assert.Equal("А", (string)ia["u"]);
        Assert.Equal("Ia", (string)info["a"]![0]!["n"]);
    }

    /// <summary>The state codes are the desktop lookup's: 1 off, 2 on.</summary>
    [Theory]
    [InlineData(0, 1)]
    [InlineData(1, 2)]
    public async Task StatusLookup_ByState_FindsTheStatusInItsStateOnly(int status, int code)
    {
        // Status 0 maps to lookup code 1 and status 1 to code 2, so code is always status + 1.
        Assert.True(await TmDataApiValuesTests.Api("operator", "op").SetStatus(1, 2, 3, status));
        var client = await _host.SignIn("operator", "op");

        var found = await WebApiHost.GetJson(client, $"/api/tm/lookup/status?s2={code}");
        // 3 - code asks for the opposite state: code 1 gives 2 and code 2 gives 1, so the switch
        // must be absent from this answer.
        var other = await WebApiHost.GetJson(client, $"/api/tm/lookup/status?s2={3 - code}");

        Assert.Contains(found["s"]!, s => (string)s["n"] == "Выключатель В-1");
        Assert.DoesNotContain(other["s"]!, s => (string)s["n"] == "Выключатель В-1");
    }

    [Fact]
    public async Task TagList_OfTheUser_IsListedWithItsValues()
    {
        var id = Guid.NewGuid();
        // The list stores tags as the packed integers from TmAddr.ToInteger, here status 1:2:3 and
        // analog 1:2:4, inside a JSON object with Statuses and Analogs arrays.
        var tags = "{\"Statuses\":[" + new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Status, 1, 2, 3).ToInteger() +
                   "],\"Analogs\":[" + new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Analog, 1, 2, 4).ToInteger() + "]}";
        // The tags text is cast to json in SQL. Owner 1 is the id these tests treat as the
        // signed-in operator, and the row is private, so it must be listed for its owner.
        await WebApiHost.Sql("INSERT INTO oik_tmtag_list (id, name, ownerid, ispublic, tags) VALUES (@id, @name, 1, false, @tags::json)",
            ("id", id), ("name", "Список оператора"), ("tags", tags));
        try
        {
            var value = (float)Math.Round(Random.Shared.NextDouble() * 100, 1);
            Assert.True(await TmDataApiValuesTests.Api("operator", "op").SetAnalog(1, 2, 4, value));
            var client = await _host.SignIn("operator", "op");

            var lists = await WebApiHost.GetJson(client, "/api/tm/lists");
            var list = await WebApiHost.GetJson(client, $"/api/tm/lists/{id}");

            Assert.Contains(lists["l"]!, l => (string)l["name"] == "Список оператора");
            Assert.Equal("Выключатель В-1", (string)list["s"]![0]!["n"]);
            Assert.Equal("Ia", (string)list["a"]![0]!["n"]);
            // The list's analog carries the value just set, so the list view reads live values
            // from the TM server rather than stored ones.
            Assert.Equal(value, (float)list["a"]![0]!["v"]);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_tmtag_list WHERE id = @id", ("id", id));
        }
    }

    [Fact]
    public async Task Alert_OffAndAcknowledged_IsListedThenRemoved()
    {
        // The alert key is the 16 bytes of a fresh GUID. The API reports it as Base64, which the
        // assertion compares against.
        var alertId = Guid.NewGuid().ToByteArray();
        // The alert is inserted as inactive, and unack keeps its default of false, so it is both
        // off and acknowledged, which is the case the test title names.
        await WebApiHost.InsertAlert(alertId, 2, "Тревога теста", new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Analog, 1, 2, 4), active: false);
        try
        {
            var client = await _host.SignIn("operator", "op");
            var before = await WebApiHost.GetJson(client, "/api/alerts");
            var alert = before["al"]!.Single(a => (string)a["n"] == "Тревога теста");

            // PostAsJsonAsync serialises the byte array as a Base64 string, the same form in which
            // the listing returned the id.
            var removed = await client.PostAsJsonAsync("/api/actions/remove-alert", new { id = alertId });
            var after = await WebApiHost.GetJson(client, "/api/alerts");

            Assert.Equal(Convert.ToBase64String(alertId), (string)alert["id"]);
            Assert.Equal(new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Analog, 1, 2, 4).ToString(), (string)alert["tm"]);
            Assert.Equal(HttpStatusCode.OK, removed.StatusCode);
            Assert.DoesNotContain(after["al"]!, a => (string)a["n"] == "Тревога теста");
        }
        finally
        {
            // The row is deleted here even if remove-alert already dropped it, so a failed removal
            // still cleans up.
            await WebApiHost.Sql("DELETE FROM oik_alerts WHERE alert_id = @id", ("id", alertId));
        }
    }

    [Fact]
    public async Task Ack_OfAStatus_IsDone()
    {
        var api = TmDataApiValuesTests.Api("operator", "op");
        var status = new Tm.Interfaces.TmStatus(1, 2, 3);
        // The current state is read first so the set below can flip it, and flipping leaves the
        // status unacknowledged, which is asserted as the precondition.
        await api.UpdateStatus(status);
        Assert.True(await api.SetStatus(1, 2, 3, status.IsOn ? 0 : 1));
        await api.UpdateStatus(status);
        Assert.True(status.IsUnacked);
        var client = await _host.SignIn("operator", "op");
        // AckData from the shared endpoint models supplies both the request URI and the JSON body,
        // so the test sends the shared request shape rather than one written by hand.
        var data = new Web.Shared.EndpointModels.Commands.AckData { Request = new() { Statuses = "1:2:3" } };

        var response = await client.PostAsync(data.RequestUri, new StringContent(data.GetRequestContent(), Encoding.UTF8, "application/json"));
        // The status is read back from the TM server after the ack, so the assertion checks the
        // server's state and not only the HTTP answer.
        await api.UpdateStatus(status);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.False(status.IsUnacked);
    }

    [Fact]
    public async Task EventsArchive_ListsTheEventsOfTheRange()
    {
        // A random 16-byte elix keys the inserted event, and the fixed time puts it in its own day
        // so the range query finds it among few other events.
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
            // The range covers the whole day that contains the inserted time, from midnight to the
            // next midnight.
            const string url = "/api/events/archive?start=2001-02-03T00:00:00&end=2001-02-04T00:00:00";

            var before = (await WebApiHost.GetJson(client, url))["ev"]!.Single(e => (string)e["n"] == "Событие теста");
            // A note addresses its event by the elix as the two numbers r and m returned in the
            // archive listing, not by the raw bytes that were inserted.
            var note = await client.PostAsJsonAsync("/api/events/notes", new
            {
                elix = new { r = (ulong)before["elix"]!["r"], m = (ulong)before["elix"]!["m"] },
                comm = "Проверено"
            });
            var after = (await WebApiHost.GetJson(client, url))["ev"]!.Single(e => (string)e["n"] == "Событие теста");

            Assert.Equal(HttpStatusCode.OK, note.StatusCode);
            // "nc" is the note comment: it is empty before the post and holds the new text after
            // it.
            Assert.Null((string)before["nc"]);
            Assert.Equal("Проверено", (string)after["nc"]);
        }
        finally
        {
            // The note row and the event row share the elix, so each is deleted by that key.
            await WebApiHost.Sql("DELETE FROM oik_event_log_notes WHERE elix = @elix", ("elix", elix));
            await WebApiHost.Sql("DELETE FROM oik_event_log_elix WHERE elix = @elix", ("elix", elix));
        }
    }

    [Fact]
    public async Task LatestEvents_EndWithTheServersLastEvent()
    {
        var client = await _host.SignIn("operator", "op");
        // The state of 1:2:3 is read and the opposite command is sent, so the TM server logs a
        // fresh event before the latest events are asked for.
        var value = (int)(await WebApiHost.GetJson(client, "/api/tm/values?s=1:2:3"))["s"]![0]!["s"]!;
        await client.PostAsJsonAsync("/api/actions/telecontrol", new { s = "1:2:3", cmd = value == 1 ? "Off" : "On" });

        var elix = await WebApiHost.GetJson(client, "/api/events/elix");
        var latest = await WebApiHost.GetJson(client, "/api/events/latest?quantity=2");

        Assert.Equal(2, latest["ev"]!.Count());
        // The last of the two latest events carries the server's current elix, so the list is
        // ordered oldest to newest. The check assumes no other event arrives between the two
        // calls.
        Assert.Equal((ulong)elix["elix"]!["r"], (ulong)latest["ev"]![1]!["elix"]!["r"]);
    }

    [Fact]
    public async Task Telecontrol_SwitchesTheStatus()
    {
        var client = await _host.SignIn("operator", "op");
        var before = (int)(await WebApiHost.GetJson(client, "/api/tm/values?s=1:2:3"))["s"]![0]!["s"]!;
        // The state is 0 or 1, so the command always asks for the other state.
        var command = before == 1 ? "Off" : "On";

        var response = await client.PostAsJsonAsync("/api/actions/telecontrol", new { s = "1:2:3", cmd = command });
        var after = (int)(await WebApiHost.GetJson(client, "/api/tm/values?s=1:2:3"))["s"]![0]!["s"]!;

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // After switching, the state must be the other one: 1 - before turns 1 into 0 and 0 into
        // 1.
        Assert.Equal(1 - before, after);
    }

    [Fact]
    public async Task Documents_CatalogAndPdf_OfTheOwner()
    {
        var id = Guid.NewGuid();
        // The bytes start with a PDF header, and the endpoint must return them byte for byte.
        var pdf = Encoding.ASCII.GetBytes("%PDF-1.4 test");
        // The document is owned by user 1 with no group, so it reaches the operator only as its
        // owner.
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
        // Type ids between 900000 and 900999 are randomised to keep clear of seeded types and of
        // rows from other runs.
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
            // The icon is stored as UTF-8 bytes and must be served as SVG with exactly the
            // inserted text.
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
        // The same packed address serves as both plan and fact tag. It is cast to int for the
        // integer column, and plan_step 30 comes back as "stp".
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

        // "TMS" is the Tm:Server setting that WebApiHost applies to the host.
        Assert.Equal("TMS", (string)server["server"]);
        Assert.True((bool)server["isOnline"]);
        // A five-minute window either way tolerates clock differences between the TM server and
        // the test machine.
        Assert.InRange((DateTime)time["time"]!, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
    }

    [Fact]
    public async Task WebClient_IsServed_WithFallbackToIndex()
    {
        // No sign-in is needed here: /tm-tree is a client route and not a file, so the fallback
        // serves the index page that loads the Blazor script.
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

        // TmValuesData builds the URL and body from its request, and the endpoint must answer a
        // POST with the request as body just as it answers the query form; one status and one
        // analog asked give exactly one of each.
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
        // The upsert lets the insert succeed whether or not user 1 already has a row, and the
        // finally block then deletes that row entirely.
        await WebApiHost.Sql("INSERT INTO oik_user (userid, json2) VALUES (1, @json) ON CONFLICT (userid) DO UPDATE SET json2 = @json",
            ("json", "{\"ThemeId\":2}"));
        try
        {
            var client = await _host.SignIn("operator", "op");

            var settings = await client.GetStringAsync("/api/settings/user");
            var tree = await WebApiHost.GetJson(client, "/api/tm-tree/ch-and-rtu");

            // The settings come back as the stored text itself, compared character for character.
            Assert.Equal("{\"ThemeId\":2}", settings);
            Assert.Equal(2, (int)tree["rtu"]![0]!["id"]);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_user WHERE userid = 1");
        }
    }

    [Fact]
    public async Task GridSettings_AreTheUsersSavedLayout()
    {
        await WebApiHost.Sql("INSERT INTO oik_uiitem (ownerid, id, xml1) VALUES (1, 'ArchEventsGridSettings', @xml::xml) " +
                             "ON CONFLICT (ownerid, id) DO UPDATE SET xml1 = EXCLUDED.xml1",
            ("xml", "<Grid><Column UniqueName=\"NoteComment\" DisplayIndex=\"2\" Width=\"Auto\" IsVisible=\"true\" /></Grid>"));
        try
        {
            var client = await _host.SignIn("operator", "op");

            var grid = await WebApiHost.GetJson(client, "/api/settings/grid");

            // Only the events grid has a saved layout here, so the alerts grid is empty. The saved
            // column's UniqueName, IsVisible and DisplayIndex come back as "un", "v" and "ix".
            Assert.Empty(grid["al"]!);
            Assert.Equal("NoteComment", (string)grid["ev"]![0]!["un"]);
            Assert.True((bool)grid["ev"]![0]!["v"]);
            Assert.Equal(2, (int)grid["ev"]![0]!["ix"]);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_uiitem WHERE ownerid = 1 AND id = 'ArchEventsGridSettings'");
        }
    }

    [Fact]
    public async Task AppConfig_TopPanelWithLogoutAndTheWidgetsSubjects()
    {
        var client = await _host.SignIn("operator", "op");

        var config = System.Text.Json.JsonSerializer.Deserialize<Web.Shared.EndpointModels.Settings.AppConfigResponse>(
            await client.GetStringAsync("/api/settings/app-config"))!;

        // Every top panel's left, centre and right widgets are flattened and turned into
        // WidgetConfig through CreateFromDto, so the checks run on the converted widgets and not
        // on the raw DTOs.
        var widgets = config.TopPanels.SelectMany(p => p.LeftWidgets.Concat(p.CenterWidgets).Concat(p.RightWidgets))
            .Select(Web.Shared.Models.WidgetConfig.CreateFromDto).ToList();
        Assert.Contains(widgets, w => w.Type == Web.Shared.Models.WidgetType.Logout);
        // Single also asserts that the app config holds exactly one widget of each of these two
        // types.
        Assert.Equal("1:2:1;1:2:2", widgets.Single(w => w.Type == Web.Shared.Models.WidgetType.TelecontrolKey).Data);
        Assert.Equal("1:1:2", widgets.Single(w => w.Type == Web.Shared.Models.WidgetType.TmAnalog).Data);
    }

    [Fact]
    public async Task Placard_IsHungMovedEditedAndTakenDown()
    {
        // Randomised type and object ids keep this placard apart from others; the placard's own id
        // is assigned by the server and found through the object id.
        var typeId = 910000 + Random.Shared.Next(1000);
        var objectId = 800000 + Random.Shared.Next(1000);
        var client = await _host.SignIn("operator", "op");

        var add = await client.PostAsJsonAsync("/api/placards/add",
            new { typId = typeId, idx = 7, comm = "Работают люди", sch = 1, typ = 1, obj = objectId, sc = 1.0, pos = 0, eq = "В-1" });
        var placards = await WebApiHost.GetJson(client, "/api/placards");
        var placard = placards["pl"]!.Single(p => (int)p["objId"] == objectId);
        var id = (string)placard["id"];
        try
        {
            // Index 7 was just used for this type, so the index check must answer true.
            var taken = await WebApiHost.GetJson(client, $"/api/placards/is-index-taken?typeid={typeId}&index=7");
            var move = await client.PostAsJsonAsync("/api/placards/move", new { id, x = 10, y = 20, eq = "В-1" });
            var update = await client.PostAsJsonAsync("/api/placards/update", new { id, idx = 8, comm = "Не включать", sc = 1.0, pos = 1, eq = "В-1" });
            var remove = await client.PostAsJsonAsync("/api/placards/remove", new { id, eq = "В-1" });
            var removeAgain = await client.PostAsJsonAsync("/api/placards/remove", new { id, eq = "В-1" });

            Assert.Equal(HttpStatusCode.OK, add.StatusCode);
            Assert.Equal("Работают люди", (string)placard["comm"]);
            Assert.True((bool)taken["r"]);
            Assert.Equal(HttpStatusCode.OK, move.StatusCode);
            Assert.Equal(HttpStatusCode.OK, update.StatusCode);
            Assert.Equal(HttpStatusCode.OK, remove.StatusCode);
            // The second removal finds nothing and answers NotFound, so removal is not silently
            // repeated.
            Assert.Equal(HttpStatusCode.NotFound, removeAgain.StatusCode);
        }
        finally
        {
            // The placard is deleted by object id, which still cleans up if any step above failed.
            await WebApiHost.Sql("DELETE FROM oik_placards_active WHERE tob_object = @obj", ("obj", objectId));
        }
    }

    [Fact]
    public async Task Map_ViewWithTheDesktopDefaults()
    {
        var mapId = 700000 + Random.Shared.Next(1000);
        await WebApiHost.Sql("INSERT INTO oik_map (mapid, centerlatitude, centerlongitude, zoom) VALUES (@id, 55.75, 37.62, 10)", ("id", mapId));
        try
        {
            var client = await _host.SignIn("operator", "op");

            var maps = await WebApiHost.GetJson(client, "/api/maps");
            var map = await WebApiHost.GetJson(client, $"/api/maps/{mapId}");

            Assert.Contains(maps["m"]!, m => (int)m["id"] == mapId);
            Assert.Equal(55.75, (double)map["lat"]);
            Assert.Equal(10, (int)map["z"]);
            // The inserted row sets no maximum zoom, so the 18 comes from the API.
            Assert.Equal(18, (int)map["zMax"]);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_map WHERE mapid = @id", ("id", mapId));
        }
    }

    [Fact]
    public async Task Documents_SchemeInfoAndCimContent()
    {
        var schemeDoc = Guid.NewGuid();
        var cimDoc = Guid.NewGuid();
        var schemeId = 600000 + Random.Shared.Next(1000);
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, 1, @name, 1)", ("id", schemeDoc), ("name", "Схема теста"));
        // The scheme document is linked to its scheme id through oik_doc_scheme, and the CIM
        // document keeps its JSON as bytes in oik_doc_cim_scheme.
        await WebApiHost.Sql("INSERT INTO oik_doc_scheme (id, scheme_id) VALUES (@id, @sch)", ("id", schemeDoc), ("sch", schemeId));
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, 8, @name, 1)", ("id", cimDoc), ("name", "CIM теста"));
        await WebApiHost.Sql("INSERT INTO oik_doc_cim_scheme (id, content) VALUES (@id, @content)", ("id", cimDoc), ("content", Encoding.UTF8.GetBytes("{\"e\":[]}")));
        try
        {
            var client = await _host.SignIn("operator", "op");

            var info = await WebApiHost.GetJson(client, $"/api/scheme/{schemeDoc}/info");
            var cim = await client.GetStringAsync($"/api/cim/{cimDoc}");

            Assert.Equal("Схема теста", (string)info["n"]);
            Assert.Equal(schemeId, (int)info["schId"]);
            Assert.Equal("{\"e\":[]}", cim);
        }
        finally
        {
            // The child rows are deleted before the two oik_doc rows.
            await WebApiHost.Sql("DELETE FROM oik_doc_scheme WHERE id = @id", ("id", schemeDoc));
            await WebApiHost.Sql("DELETE FROM oik_doc_cim_scheme WHERE id = @id", ("id", cimDoc));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @a OR id = @b", ("a", schemeDoc), ("b", cimDoc));
        }
    }

    [Fact]
    public async Task ImpulseArchive_SlicesOfAnAnalog()
    {
        var value = (float)Math.Round(Random.Shared.NextDouble() * 100, 1);
        Assert.True(await TmDataApiValuesTests.Api("operator", "op").SetAnalog(1, 2, 4, value));
        var client = await _host.SignIn("operator", "op");
        // The window runs from ten minutes ago to one minute ahead, and step=60 asks for one slice
        // per minute.
        var start = DateTime.Now.AddMinutes(-10);
        var end = start.AddMinutes(11);

        var slices = await WebApiHost.GetJson(client,
            $"/api/impulse-archive/slices?analog=1:2:4&startTime={start:s}&endTime={end:s}&step=60");

        // a slice a step up to the end; the last is the value set now
        var times = slices["retro"]!.Select(r => (DateTime)r["t"]!).ToList();
        // Zipping the list with itself shifted by one pairs each slice with the one before it, so
        // every gap must be exactly one minute.
        Assert.All(times.Skip(1).Zip(times), t => Assert.Equal(TimeSpan.FromMinutes(1), t.First - t.Second));
        // Comparing the times in the "s" format matches them to the second.
        Assert.Equal(end.ToString("s"), times[^1].ToString("s"));
        Assert.Equal(value, (float)slices["retro"]!.Last()["v"]);
    }

    [Fact]
    public async Task ModelEquipment_NamesAndLinkedStatus_InTheOrderAsked()
    {
        var id = Guid.NewGuid();
        await WebApiHost.Sql("INSERT INTO oik_cim_equipment (id, name, scheme_item_type, tmlink) VALUES (@id, @name, 3, '1:2:3')",
            ("id", id), ("name", "Выключатель В-1"));
        try
        {
            var client = await _host.SignIn("operator", "op");

            // An unknown GUID comes first and the inserted one second; the answer keeps that order
            // and gives the unknown id an empty name.
            var info = await WebApiHost.GetJson(client, $"/api/model/equipment-info?ids={Guid.NewGuid()},{id}");

            Assert.Equal("", (string)info["i"]![0]!["n"]);
            Assert.Equal("Выключатель В-1", (string)info["i"]![1]!["n"]);
            Assert.Equal(3, (int)info["i"]![1]!["typ"]);
            // "tmn" is the name of the linked status 1:2:3 from the seed, which here is the same
            // as the equipment's name.
            Assert.Equal("Выключатель В-1", (string)info["i"]![1]!["tmn"]);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_cim_equipment WHERE id = @id", ("id", id));
        }
    }

    [Fact]
    public async Task Report_IsRenderedByTheReportService_WithItsData()
    {
        var id = Guid.NewGuid();
        // The report's data source runs a query returning 42, so the rendered page must show that
        // value in a table cell.
        const string xml = "<Report Name=\"Тест\" Title=\"Отчёт теста\"><DataSources><SqlDataSource Name=\"ds\" ProviderName=\"Npgsql\" " +
                           "ConnectionString=\"localOik\" SelectCommand=\"SELECT 42 AS answer\" /></DataSources></Report>";
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, 3, @name, 1)", ("id", id), ("name", "Отчёт теста"));
        await WebApiHost.Sql("INSERT INTO oik_doc_report (id, content, specialty) VALUES (@id, @content, 5)", ("id", id), ("content", Encoding.UTF8.GetBytes(xml)));
        try
        {
            var client = await _host.SignIn("operator", "op");

            // The report service works in steps: create a client, then an instance of the report
            // for that client, then a document in a format, and then fetch its page 1. Each step's
            // id goes into the next URL.
            var clientId = (string)(await Post(client, "/api/report/clients", new { }))["clientId"];
            var instanceId = (string)(await Post(client, $"/api/report/clients/{clientId}/instances", new { report = id.ToString(), parameterValues = new { } }))["instanceId"];
            var documentId = (string)(await Post(client, $"/api/report/clients/{clientId}/instances/{instanceId}/documents", new { format = "HTML5Interactive" }))["documentId"];
            var page = await WebApiHost.GetJson(client, $"/api/report/clients/{clientId}/instances/{instanceId}/documents/{documentId}/pages/1");
            var info = await WebApiHost.GetJson(client, $"/api/report-info/{id}");

            Assert.Contains("<td>42</td>", (string)page["pageContent"]);
            // The stored specialty 5 comes back as "sp" in the report info.
            Assert.Equal(5, (int)info["sp"]);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_doc_report WHERE id = @id", ("id", id));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", id));
        }
    }

    /// <summary>
    /// Unlike WebApiHost.GetJson, this sends a POST with a JSON body, asserts OK before parsing,
    /// and returns the parsed answer.
    /// </summary>
    private static async Task<JToken> Post(HttpClient client, string url, object body)
    {
        var response = await client.PostAsJsonAsync(url, body);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JToken.Parse(await response.Content.ReadAsStringAsync());
    }
}
