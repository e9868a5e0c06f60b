using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Newtonsoft.Json.Linq;
using TmServer;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// More jobs of the web API through its HTTP pipeline: the TM points a test needs are added to the
/// stand-in on a channel of their own (8, not in the tree), its database rows are inserted by the test.
/// </summary>
[Collection("TmServer")]
public class WebApiMoreJobsTests : IClassFixture<WebApiHost>
{
    /// <summary>
    /// Every point Point adds has an address beginning "8:1:".
    /// </summary>
    private const int Channel = 8, Rtu = 1;
    private readonly TmServerFixture _server;
    private readonly WebApiHost _host;

    public WebApiMoreJobsTests(TmServerFixture server, WebApiHost host)
    {
        _server = server;
        _host = host;
    }

    /// <summary>A point of the stand-in on the tests' channel; its address "8:1:point".</summary>
    private string Point(string type, int point, double value = 0, int classId = 0, uint flags = 0, bool telecontrol = false)
    {
        lock (_server.Server.Store.Lock)
        {
            // TryAdd keeps a point that is already there. A repeated theory case or a second call
            // with the same type and number leaves the first point's value, class and flags
            // unchanged.
            _server.Server.Store.Points.TryAdd((type, Channel, Rtu, point), new TmPoint
            {
                Type = type, Ch = Channel, Rtu = Rtu, Point = point, Name = $"Тест {point}", Value = value, ClassId = classId,
                Flags = flags | (telecontrol ? TmStore.FlagTelecontrolPresent | TmStore.FlagAnalogRegulated : 0), Telecontrol = telecontrol,
            });
        }
        // For example, Point("status", 4) returns "8:1:4".
        return $"{Channel}:{Rtu}:{point}";
    }

    [Theory]
    [InlineData("cl=78", "Тест 2")]
    [InlineData("f=ManuallySet&cl=77,78", "Тест 1")]
    public async Task StatusLookup_ByFlagsAndClass(string query, string found)
    {
        // Point 1 has class 77 and the manual flag; point 2 has class 78 and no flags. So "cl=78"
        // matches only point 2, and adding "f=ManuallySet" over both classes matches only point 1.
        Point("status", 1, classId: 77, flags: TmStore.FlagManuallySet);
        Point("status", 2, classId: 78);
        var client = await _host.SignIn("operator", "op");

        var statuses = await WebApiHost.GetJson(client, "/api/tm/lookup/status?" + query);

        // The whole answer must be that one name, so a seed point in these classes would also fail
        // the test.
        Assert.Equal([found], statuses["s"]!.Select(s => (string)s["n"]));
    }

    /// <summary>
    /// A query answered from the test seed, or from the analog 8:1:21 of its own: 7 now, 5 since a day ago.
    /// </summary>
    [Theory]
    [InlineData("/api/tm/classes/status", "cl[*].n", "Выключатели")]
    [InlineData("/api/tm/classes/analog", "cl[*].n", "Токи")]
    [InlineData("/api/tm/alarms?n=1:2:4", "alrm[*].n", "Перегрузка")]
    [InlineData("/api/actions/regulate-script?a=1:2:6", "cond[*].t", "Заземляющий нож ЗН-1 = ОТКЛ")]
    [InlineData("/api/tm/values-from-retro?a=8:1:21&t={t}", "a[*].v", "5")]
    [InlineData("/api/tm/lookup/analog?cto=2&ctm=600", "a[*].n", "Тест 21")]
    public async Task Query_AnswersWhatTheServerHolds(string url, string path, string expected)
    {
        Point("analog", 21, value: 7);
        lock (_server.Server.Store.Lock)
        {
            // Time and history are reset on each run, because TryAdd may have kept the point from
            // an earlier case.
            var analog = _server.Server.Store.Find("analog", Channel, Rtu, 21);
            analog.Time = DateTime.UtcNow.AddDays(-1);
            analog.History.Clear();
            // The only history entry is 5 at the point's time a day ago. A retro read 12 hours
            // back therefore finds 5 in force, while the current value stays 7.
            analog.History.Add((analog.Time, 5, 0));
        }
        var client = await _host.SignIn("operator", "op");

        // {t} becomes local time 12 hours ago in the sortable "s" form, without a zone; only the
        // retro case carries it.
        var answer = await WebApiHost.GetJson(client, url.Replace("{t}", DateTime.Now.AddHours(-12).ToString("s")));

        // All matches of the path are joined with ";", so the answer must hold exactly the
        // expected list; one extra class or alarm would fail.
        Assert.Equal(expected, string.Join(";", answer.SelectTokens(path)));
    }

    [Fact]
    public async Task RemoveAlerts_DropsTheOffAndAcknowledgedOnes()
    {
        // Two random 16-byte ids, so runs never collide on alert_id.
        var ids = new[] { Guid.NewGuid().ToByteArray(), Guid.NewGuid().ToByteArray() };
        await WebApiHost.InsertAlert(ids[0], 1, "Снятая тревога", new TmAddr(TmType.Status, 1, 2, 3), active: false);
        await WebApiHost.InsertAlert(ids[1], 1, "Действующая тревога", new TmAddr(TmType.Status, 1, 2, 3));
        try
        {
            var client = await _host.SignIn("operator", "op");

            // Both ids are sent, but only the inactive alert is expected to disappear.
            var removed = await client.PostAsJsonAsync("/api/actions/remove-alerts", new { ids });
            var names = (await WebApiHost.GetJson(client, "/api/alerts"))["al"]!.Select(a => (string)a["n"]).ToList();

            Assert.Equal(HttpStatusCode.OK, removed.StatusCode);
            Assert.DoesNotContain("Снятая тревога", names);
            Assert.Contains("Действующая тревога", names);
        }
        finally
        {
            // Both rows are deleted whatever the test did, including the one the route kept.
            await WebApiHost.Sql("DELETE FROM oik_alerts WHERE alert_id = ANY(@ids)", ("ids", ids));
        }
    }

    [Fact]
    public async Task TelecontrolPassword_IsGivenToTheServer()
    {
        var client = await _host.SignIn("operator", "op");

        // The password is the same one used to sign in; only a 200 answer is checked.
        var response = await client.PostAsJsonAsync("/api/actions/telecontrol-password", new { p = "op" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task AlertsDigest_ByImportance_AndAckAll()
    {
        var tag = Point("status", 3, value: 1, flags: TmStore.FlagUnacked);
        var ids = new[] { Guid.NewGuid().ToByteArray(), Guid.NewGuid().ToByteArray() };
        var addr = new TmAddr(TmType.Status, Channel, Rtu, 3);
        // An alert of importance 3 that is active and unacked, and one of importance 1 that is
        // inactive but unacked.
        await WebApiHost.InsertAlert(ids[0], 3, "Авария теста", addr, unack: true);
        await WebApiHost.InsertAlert(ids[1], 1, "Предупреждение теста", addr, active: false, unack: true);
        try
        {
            var client = await _host.SignIn("operator", "op");

            var digest = (await WebApiHost.GetJson(client, "/api/alerts/digest"))["al"]!;
            var alert = (await WebApiHost.GetJson(client, "/api/alerts"))["al"]!.Single(a => (string)a["n"] == "Авария теста");
            var ackAll = await client.PostAsync("/api/actions/ack-all", null);
            // A missing "f" counts as no flags.
            var flags = (int?)(await WebApiHost.GetJson(client, "/api/tm/values?s=" + tag))["s"]![0]!["f"] ?? 0;

            // Single fails unless the digest holds exactly one entry per importance.
            Assert.True((bool)digest.Single(d => (int)d["imp"] == 3)["isAct"]);
            Assert.True((bool)digest.Single(d => (int)d["imp"] == 1)["isUnack"]);
            Assert.Equal(3, (int)alert["imp"]);
            Assert.Equal(HttpStatusCode.OK, ackAll.StatusCode);
            Assert.Equal(0, flags & (int)TmStore.FlagUnacked);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_alerts WHERE alert_id = ANY(@ids)", ("ids", ids));
        }
    }

    [Fact]
    public async Task TagEvents_AreBlockedListedAndUnblocked()
    {
        // The route takes the address with a "TC" prefix, as in "TC8:1:4".
        var tag = "TC" + Point("status", 4);
        var client = await _host.SignIn("admin", "adm");

        // Blocks events until an hour from now, local time.
        var block = await client.PostAsJsonAsync("/api/actions/block-tag-events", new { tag, end = DateTime.Now.AddHours(1) });
        var blocked = await WebApiHost.GetJson(client, "/api/tm/blocked-events");
        var unblock = await client.PostAsJsonAsync("/api/actions/unblock-tag-events", new { tag });
        var after = await WebApiHost.GetJson(client, "/api/tm/blocked-events");

        Assert.Equal(HttpStatusCode.OK, block.StatusCode);
        Assert.Contains(blocked["t"]!, t => (string)t["n"] == "Тест 4");
        Assert.Equal(HttpStatusCode.OK, unblock.StatusCode);
        Assert.DoesNotContain(after["t"]!, t => (string)t["n"] == "Тест 4");
    }

    /// <summary>A command on a point of its own; then the point's value and flags.</summary>
    [Theory]
    [InlineData("teleregulate", "analog", 10, """{"a":"{0}","cmd":3,"value":55.5}""", 55.5, 0u)]
    [InlineData("switch-status-manually", "status", 11, """{"s":"{0}"}""", 0, TmStore.FlagManuallySet)]
    [InlineData("set-analog-manually", "analog", 12, """{"a":"{0}","v":42.5}""", 42.5, TmStore.FlagManuallySet)]
    [InlineData("switch-status-manually-blocked", "status", 13, """{"s":"{0}"}""", 0, 0x08u)]
    [InlineData("switch-analog-manually-blocked", "analog", 14, """{"a":"{0}"}""", 0, 0x08u)]
    [InlineData("switch-status-flags", "status", 15, """{"s":"{0}","f":1}""", 0, TmStore.FlagUnreliable)]
    [InlineData("switch-analog-flags", "analog", 16, """{"a":"{0}","f":1}""", 0, TmStore.FlagUnreliable)]
    [InlineData("set-normal-status", "status", 17, """{"s":"{0}","ns":1}""", 0, TmStore.FlagAbnormal)]
    [InlineData("set-statuses", "status", 18, """{"s":["{0}"],"v":[1]}""", 1, 0u)]
    [InlineData("set-analogs", "analog", 19, """{"a":["{0}"],"v":[7.5]}""", 7.5, 0u)]
    public async Task Command_SetsTheValueOrFlags(string route, string type, int point, string body, double value, uint flags)
    {
        // The manual switch starts from an "on" status: it sets the opposite of the current value.
        var tag = Point(type, point, route == "switch-status-manually" ? 1 : 0, telecontrol: route == "teleregulate");
        // Commands are sent as admin.
        var client = await _host.SignIn("admin", "adm");

        // The address replaces {0} in the body. For example, set-analog-manually on point 12 sends
        // {"a":"8:1:12","v":42.5}.
        var response = await client.PostAsync("/api/actions/" + route,
            new StringContent(body.Replace("{0}", tag), Encoding.UTF8, "application/json"));
        // The query key and the answer key are the type's first letter: "s" or "a".
        var values = await WebApiHost.GetJson(client, $"/api/tm/values?{type[0]}={tag}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var tm = values[type[..1]]![0]!;
        // A status value is read from "s", an analog value from "v".
        Assert.Equal(value, (double)tm[type == "status" ? "s" : "v"]);
        // The returned flags are masked with the expected ones, so other bits may be set. With 0u
        // the check always holds, and only the value is tested.
        Assert.Equal(flags, ((uint?)tm["f"] ?? 0) & flags);
    }

    [Theory]
    [InlineData(2, "oik_doc_svg", "/api/svg/{0}.svg", "image/svg+xml")]
    [InlineData(4, "oik_doc_excel_dashboard", "/api/excel/{0}", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")]
    public async Task Document_ContentOfTheOwner(int docType, string table, string route, string mediaType)
    {
        var id = Guid.NewGuid();
        var content = Encoding.UTF8.GetBytes($"документ {id}");
        // The document row has owner user_id 1, with the type that selects the content table.
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, @type, @name, 1)",
            ("id", id), ("type", docType), ("name", "Документ теста"));
        await WebApiHost.Sql($"INSERT INTO {table} (id, content) VALUES (@id, @content)", ("id", id), ("content", content));
        try
        {
            var client = await _host.SignIn("operator", "op");

            // For example, /api/svg/{id}.svg.
            var response = await client.GetAsync(route.Replace("{0}", id.ToString()));

            Assert.Equal(mediaType, response.Content.Headers.ContentType!.MediaType);
            // The bytes must come back unchanged.
            Assert.Equal(content, await response.Content.ReadAsByteArrayAsync());
        }
        finally
        {
            // Rows are deleted in the reverse order of their insertion.
            await WebApiHost.Sql($"DELETE FROM {table} WHERE id = @id", ("id", id));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", id));
        }
    }

    [Fact]
    public async Task Scheme_JsonBindingsPlacards_AndTheSchemesOfATag()
    {
        var doc = Guid.NewGuid();
        var placard = Guid.NewGuid();
        // A random number from 500000 to 500999 serves as the scheme id, the placard type id and
        // the tob_scheme.
        var schemeId = 500000 + Random.Shared.Next(1000);
        var tag = Point("status", 5);
        const string json = "{\"e\":[{\"id\":7}]}";
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, 1, @name, 1)", ("id", doc), ("name", "Схема ПС теста"));
        // @json::json stores the text in a json column; it must come back exactly as written.
        await WebApiHost.Sql("INSERT INTO oik_doc_scheme (id, scheme_id, content_json) VALUES (@id, @sch, @json::json)",
            ("id", doc), ("sch", schemeId), ("json", json));
        // This binds object 7 of type 4 on the scheme to the TMA of point 8:1:5.
        await WebApiHost.Sql("INSERT INTO oik_sch_bindings (binding_type, tob_scheme, tob_type, tob_object, tma, tma_type, order_ix) " +
                             "VALUES (@bt, @sch, 4, 7, @tma, 1, 0)",
            ("bt", (int)TobBindingType.VtagStatus), ("sch", schemeId), ("tma", new TmAddr(TmType.Status, Channel, Rtu, 5).ToTma()));
        await WebApiHost.Sql("INSERT INTO oik_placards_types (id, name, action, priority) VALUES (@sch, @name, 0, 1)",
            ("sch", schemeId), ("name", "Не включать"));
        // The placard hangs on the same object 7 and refers to the type inserted above.
        await WebApiHost.Sql("INSERT INTO oik_placards_active (id, type_id, created_time, operator, comment, tob_scheme, tob_type, tob_object, scale, position) " +
                             "VALUES (@id, @sch, now(), 'operator', @comm, @sch, 4, 7, 1, 0)",
            ("id", placard), ("sch", schemeId), ("comm", "Работают люди"));
        try
        {
            var client = await _host.SignIn("operator", "op");

            var content = await client.GetStringAsync($"/api/scheme/{doc}.json");
            var bindings = await WebApiHost.GetJson(client, $"/api/scheme/{doc}/bindings");
            var placards = await WebApiHost.GetJson(client, $"/api/scheme/{doc}/placards");
            // The scheme search by the point's address must find this document only.
            var schemes = await WebApiHost.GetJson(client, $"/api/scheme/find?s={tag}");

            Assert.Equal(json, content);
            var binding = Assert.Single(bindings["b"]!);
            Assert.Equal(7, (int)binding["obj"]);
            Assert.Equal(new TmAddr(TmType.Status, Channel, Rtu, 5).ToTma(), (int)binding["tma"]);
            var hung = Assert.Single(placards["pl"]!);
            Assert.Equal("Не включать", (string)hung["typN"]);
            Assert.Equal("Работают люди", (string)hung["comm"]);
            Assert.Equal(doc, (Guid)Assert.Single(schemes["sch"]!)["id"]!);
        }
        finally
        {
            // Rows are deleted in the reverse order of their insertion.
            await WebApiHost.Sql("DELETE FROM oik_placards_active WHERE id = @id", ("id", placard));
            await WebApiHost.Sql("DELETE FROM oik_placards_types WHERE id = @sch", ("sch", schemeId));
            await WebApiHost.Sql("DELETE FROM oik_sch_bindings WHERE tob_scheme = @sch", ("sch", schemeId));
            await WebApiHost.Sql("DELETE FROM oik_doc_scheme WHERE id = @id", ("id", doc));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", doc));
        }
    }

    [Fact]
    public async Task Retro_ImpulseArchive_AndPdcRetro_OfTheHistory()
    {
        var tag = Point("analog", 20, value: 30);
        // a quarter of an hour ago 10, then 20 from ten minutes ago, 30 now
        var start = DateTime.Now.AddMinutes(-15);
        // Truncates to a whole second, so the "s" form in the query names the same instants as the
        // history entries.
        start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
        lock (_server.Server.Store.Lock)
        {
            var history = _server.Server.Store.Find("analog", Channel, Rtu, 20).History;
            history.Clear();
            // History is kept in UTC, while the query range is given in local time.
            history.Add((start.ToUniversalTime(), 10, 0));
            history.Add((start.AddMinutes(5).ToUniversalTime(), 20, 0));
            history.Add((start.AddMinutes(15).ToUniversalTime(), 30, 0));
        }
        // The range runs from 15 to 5 minutes ago, covering the first two entries but not the
        // third.
        var range = $"analog={tag}&startTime={start:s}&endTime={start.AddMinutes(10):s}";
        var client = await _host.SignIn("operator", "op");

        // A 300-second step samples the start, +5 and +10 minutes. At +10 the value is still 20,
        // because 30 only arrives at +15, which gives 10, 20, 20.
        var retro = await WebApiHost.GetJson(client, $"/api/retro?{range}&step=300");
        // The instant archive lists the changes inside the range, 10 and 20.
        var instant = await WebApiHost.GetJson(client, $"/api/impulse-archive/instant?{range}");
        // One 600-second step covers the whole range. Five minutes at 10 and five at 20 average to
        // 15, with a minimum of 10 and a maximum of 20.
        var average = await WebApiHost.GetJson(client, $"/api/impulse-archive/average?{range}&step=600");
        // Hourly steps over tomorrow give 24 samples, each with the last value, 30, the last at
        // 23:00.
        var tomorrow = await WebApiHost.GetJson(client, $"/api/retro/today?analog={tag}&step=3600&timeInterval=Tomorrow");

        Assert.Equal([10f, 20f, 20f], retro["retro"]!.Select(r => (float)r["v"]));
        Assert.Equal([10f, 20f], instant["retro"]!.Select(r => (float)r["v"]));
        var avg = Assert.Single(average["retro"]!);
        Assert.Equal(15f, (float)avg["v"], 0.1f);
        Assert.Equal(10f, (float)avg["i"]);
        Assert.Equal(20f, (float)avg["a"]);
        // the planned day: the hours of tomorrow, each with the value in force
        Assert.Equal(Enumerable.Repeat(30f, 24), tomorrow["retro"]!.Select(r => (float)r["v"]));
        Assert.Equal(DateTime.Today.AddDays(1).AddHours(23), (DateTime)tomorrow["retro"]!.Last()["t"]);
    }

    [Fact]
    public async Task ModelTopology_StatesOfTheObjects_AsTheClientReadsThem()
    {
        // the service's codes in oik_cim_topology: 1 voltage, 2 ground, 0 none
        var scheme = Random.Shared.Next(100_000, 2_000_000);
        // Each id encodes the scheme together with object 1, 2 or 3.
        var ids = new[] { 1, 2, 3 }.Select(obj => GuidUtil.EncodeCimEquipment(scheme, obj)).ToArray();
        // UNNEST pairs the arrays element by element: object 1 gets code 1, object 2 code 2,
        // object 3 code 0.
        await WebApiHost.Sql("INSERT INTO oik_cim_topology (id, status) SELECT * FROM UNNEST(@ids, @codes)",
            ("ids", ids), ("codes", new[] { 1, 2, 0 }));
        try
        {
            var client = await _host.SignIn("operator", "op");

            // Object 4 has no row and is expected to read as None.
            var topology = await WebApiHost.GetJson(client, $"/api/model/topology?tobs={scheme}:4:1,{scheme}:4:2,{scheme}:4:3,{scheme}:4:4");

            // the client reads each number as the topology status bits
            Assert.Equal([CimTopologyStatus.VoltageOn, CimTopologyStatus.GroundOn, CimTopologyStatus.None, CimTopologyStatus.None],
                topology["topo"]!.Select(t => (CimTopologyStatus)(byte)(int)t));
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_cim_topology WHERE id = ANY(@ids)", ("ids", ids));
        }
    }

    [Fact]
    public async Task Topology_TerminalsAndTrace_AnsweredByTheTopologyService()
    {
        // source - breaker (on) - line, in the database the topology service reads
        using var model = new TopologyModel(_server.Server);
        var source = model.Add(110, itemType: 16);
        var breaker = model.Add(101);
        var line = model.Add(108);
        // Node joins two pieces, which chains the source to the breaker and the breaker to the
        // line.
        model.Node(source, breaker);
        model.Node(breaker, line);
        model.Bind(breaker, model.Status(1));
        model.Save();
        // Credentials come from the environment, falling back to "oik" for both.
        _server.Server.Store.SqlUser = Environment.GetEnvironmentVariable("OIK_DB_USER") ?? "oik";
        _server.Server.Store.SqlPassword = Environment.GetEnvironmentVariable("OIK_DB_PASSWORD") ?? "oik";
        var config = Path.GetTempFileName();
        // The service's config points at the database on the local host, on the port from
        // OIK_DB_PORT or 5432.
        File.WriteAllText(config, $"<config><topology knxTopologySqlHost=\"127.0.0.1\" knxTopologySqlPort=\"{Environment.GetEnvironmentVariable("OIK_DB_PORT") ?? "5432"}\" knxTopologyTraceType=\"2\" /></config>");

        // the service's own program in a process of its own, with its README arguments
        var output = new StringBuilder();
        // Runs through the dotnet host the test runs on, or "dotnet" from the path.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        foreach (var arg in new[] { "Belbeno.Oik.Topology.dll", "--host", ".", "--server", "TMS", "--config", config })
            start.ArgumentList.Add(arg);
        using var service = Process.Start(start)!;
        // Output events arrive on other threads, hence the lock; the text becomes the failure
        // message at 366.
        service.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        service.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        service.BeginOutputReadLine();
        service.BeginErrorReadLine();
        try
        {
            var client = await _host.SignIn("operator", "op");

            // asked until the service has loaded the model
            HttpResponseMessage terminals = null;
            // Up to 30 tries 500 ms apart, about 15 seconds. The loop stops early on a 200 or when
            // the service exits.
            for (var i = 0; i < 30 && terminals?.StatusCode != HttpStatusCode.OK && !service.HasExited; i++)
            {
                terminals = await client.GetAsync($"/api/model/terminals-status?id={line}");
                if (terminals.StatusCode != HttpStatusCode.OK) await Task.Delay(500);
            }
            Assert.True(terminals?.StatusCode == HttpStatusCode.OK, output.ToString());
            var trace = await WebApiHost.GetJson(client, $"/api/model/topology-trace?id={line}&tt={(int)TmTopologyTraceType.VoltageSource}");

            var on = (int)CimTopologyStatus.VoltageOn;
            // Each terminal's status is masked with VoltageOn, so the single terminal must be live
            // and its other bits are ignored.
            Assert.Equal([on], JToken.Parse(await terminals.Content.ReadAsStringAsync())["st"]!.Select(s => (int)s & on));
            // The trace runs from the line back to the source through the breaker.
            Assert.Equal([line, breaker, source], Assert.Single(trace["tr"]!)["eq"]!.Select(e => (Guid)e));
        }
        finally
        {
            // Asks the server to stop the service's task, then waits up to 15 s before killing the
            // process.
            _server.Server.StopTask("Topology");
            if (!service.WaitForExit(15000)) service.Kill();
            File.Delete(config);
        }
    }
}
