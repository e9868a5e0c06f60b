/*
 * The tests drive the web client through bUnit contexts from WebClientHost. Each one asks
 * _host.Client for a signed-in or signed-out context, opens a page with Open (or renders a single
 * component), and waits with WaitForAssertion for markup, JS interop calls or painted canvas
 * pixels. Data a page needs is inserted with WebApiHost.Sql or InsertAlert under fresh Guids or
 * random numbers in a per-test range, and deleted again in finally blocks. Live values come from
 * the TM server fixture's store, read under its lock by StatusValue; the telecontrol and
 * board-colour checks compare against that value. Canvas checks go through PaintCanvas, which
 * reports a size so the SkiaSharp view paints, and Pixel, which decodes the image the view
 * renders.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Shared;
using System.Net.Http.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;
using L = Belbeno.Oik.Web.ClientX.Resources.Localization.L;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The web client's (005) jobs as a user sees them: its pages rendered through its own services, calling the
/// web API (016) over the TM server stand-in and the database.
/// </summary>
[Collection("TmServer")]
public class WebClientTests : IClassFixture<WebClientHost>
{
    /// <summary>
    /// Upper bound for every WaitForAssertion: bUnit retries the assertion after each render until
    /// it passes, and rethrows its last failure once this time has run out.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    private readonly TmServerFixture _server;
    private readonly WebClientHost _host;

    public WebClientTests(TmServerFixture server, WebClientHost host)
    {
        _server = server;
        _host = host;
    }

    [Fact]
    public async Task SignIn_WrongPasswordShowsTheServersReason_ThenTheRightOneOpensThePage()
    {
        // The server's own refusal is read straight from the API, so the test expects whatever
        // text the server gives. SelectToken takes element [0] of the property under errors, and
        // throws if more than one property matches.
        var refused = JObject.Parse(await (await _host.Api.Login("operator", "wrong")).Content.ReadAsStringAsync());
        var reason = (string)refused.SelectToken("errors.*[0]");
        // Signed out: no token is in the context's local storage, so App shows the sign-in form
        // rather than the router.
        await using var client = await _host.Client();
        var app = client.Open("/tm-tree");

        // Change raises the input's change event with the value, which is how the form's bindings
        // receive it.
        app.Find("#login-username").Change("operator");
        app.Find("#login-password").Change("wrong");
        await app.Find("form").SubmitAsync();
        app.WaitForAssertion(() => Assert.Contains(reason, app.Find("#login-error").TextContent), Wait);
        // A refused sign-in must leave local storage without a token.
        Assert.Null(client.Token);

        app.Find("#login-password").Change("op");
        await app.Find("form").SubmitAsync();
        // The channel's name only appears once the router has replaced the form with the tm-tree
        // page.
        app.WaitForAssertion(() => Assert.Contains("ПС Тестовая", app.Markup), Wait);
        // The client's localStorage.setItem call landed in the context's dictionary, which Token
        // reads.
        Assert.NotNull(client.Token);
    }

    [Fact]
    public async Task TmTree_FromChannelsDownToAStatusWithItsValue()
    {
        await using var client = await _host.Client("operator", "op");
        var app = client.Open("/tm-tree");

        // The walk goes channel, then RTU, then the statuses breadcrumb. Each link is waited for
        // because every navigation loads its page asynchronously.
        foreach (var name in new[] { "ПС Тестовая", "КП 2", L.TmTree_Breadcrumb_Statuses })
        {
            app.WaitForAssertion(() => Assert.Contains(app.FindAll("a"), a => a.TextContent.Trim() == name), Wait);
            // When several links carry the name, the last one in the markup is followed.
            await client.Follow(app.FindAll("a").Last(a => a.TextContent.Trim() == name));
        }

        // The expected caption follows the store's current value of 1:2:3, since other tests in
        // the collection flip it: 1 gives DefaultCaptionOn, any other value DefaultCaptionOff.
        var caption = StatusValue() == 1 ? Tm.Interfaces.TmStatus.DefaultCaptionOn : Tm.Interfaces.TmStatus.DefaultCaptionOff;
        app.WaitForAssertion(() =>
        {
            // Single throws while the breaker's row is missing or duplicated, and WaitForAssertion
            // treats that as not rendered yet.
            var row = app.FindAll("tbody tr").Single(r => r.TextContent.Contains("Выключатель В-1"));
            Assert.Contains(row.QuerySelectorAll("td"), td => td.TextContent.Trim() == caption);
        }, Wait);
    }

    [Theory]
    [InlineData("operator", "op", true)]
    [InlineData("viewer", "v", false)]
    public async Task Telecontrol_FromTheSchemesStatusDialog_IsDoneForTheOperatorOnly(string user, string password, bool isDone)
    {
        await using var client = await _host.Client(user, password);
        // Read before anything is rendered, so the final check can compare against the value at
        // the start.
        var before = StatusValue();
        // The status model comes from the client's own IOikHttpApi, not one built by hand; the
        // first two tuple items are not needed.
        var (_, _, statuses) = await client.Services.GetRequiredService<IOikHttpApi>().GetTmStatuses(1, 2);
        // The dialog is rendered inside CascadingAuthenticationState and a LayoutView with
        // MainLayout, so it gets the user's authentication state and the layout around it. The 0,
        // 1, 2 arguments are render-tree sequence numbers, local to each fragment.
        var app = client.Render(b =>
        {
            b.OpenComponent<CascadingAuthenticationState>(0);
            b.AddAttribute(1, "ChildContent", (RenderFragment)(s =>
            {
                s.OpenComponent<LayoutView>(0);
                s.AddAttribute(1, "Layout", typeof(MainLayout));
                s.AddAttribute(2, "ChildContent", (RenderFragment)(d =>
                {
                    d.OpenComponent<SchemeTmStatusDialog>(0);
                    d.AddAttribute(1, "TmStatus", statuses.Single(s => s.Name == "Выключатель В-1"));
                    d.CloseComponent();
                }));
                s.CloseComponent();
            }));
            b.CloseComponent();
        });
        app.WaitForAssertion(() => Assert.Contains("Выключатель В-1", app.Markup), Wait);

        // For the viewer no telecontrol button is rendered at all, and the stored value must stay
        // as it was.
        if (!isDone)
        {
            Assert.DoesNotContain(app.FindAll("button"), button => button.TextContent == L.Scheme__TmStatus_TelecontrolHeader);
            Assert.Equal(before, StatusValue());
            return;
        }
        // The command waits for the confirmation dialog it opens.
        var command = app.FindAll("button").Single(button => button.TextContent == L.Scheme__TmStatus_TelecontrolHeader).ClickAsync(new());
        // The text two levels above the OK button names the breaker, so the open dialog is the one
        // for this status.
        app.WaitForAssertion(() => Assert.Contains("Выключатель В-1", app.Find("#dialog-ok").ParentElement!.ParentElement!.TextContent), Wait);
        await app.Find("#dialog-ok").ClickAsync(new());
        // The click's task finishes only after the dialog has been answered and the command sent,
        // so it is awaited after OK.
        await command;
        app.WaitForAssertion(() => Assert.Contains(L.Command_Issued, app.Markup), Wait);
        Assert.Equal(1 - before, StatusValue());
    }

    [Fact]
    public async Task Telecontrol_RefusedByTheServer_FailsForTheCaller()
    {
        await using var client = await _host.Client("viewer", "v");
        var api = client.Services.GetRequiredService<IOikHttpApi>();
        var (_, _, statuses) = await api.GetTmStatuses(1, 2);
        var before = StatusValue();

        // The command is the opposite of the current value, so a wrongly accepted command would
        // show as a change. The server's refusal reaches the caller as an HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.Telecontrol(statuses.Single(s => s.Name == "Выключатель В-1"),
            before == 1 ? Web.Shared.Models.TmControlCommand.Off : Web.Shared.Models.TmControlCommand.On, false));
        // The refusal must leave the stored value untouched.
        Assert.Equal(before, StatusValue());
    }

    [Fact]
    public async Task AlertsMonitor_ListsTheAlerts_AndItsImportanceFilterHidesOnes()
    {
        // Fresh 16-byte Guid keys keep these alerts apart from any rows other tests leave in
        // oik_alerts.
        var high = Guid.NewGuid().ToByteArray();
        var low = Guid.NewGuid().ToByteArray();
        // tm_type holds the native codes (0x8000 status, 0x8001 analog) as a smallint.
        await WebApiHost.InsertAlert(high, 3, "Тревога важная", new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Analog, 1, 2, 4));
        // Importance 0 here against 3 above: the filter checked below must hide the first and keep
        // this one.
        await WebApiHost.InsertAlert(low, 0, "Тревога неважная", new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Status, 1, 2, 3));
        try
        {
            await using var client = await _host.Client("operator", "op");
            var app = client.Open("/alerts");
            app.WaitForAssertion(() =>
            {
                Assert.Contains(app.FindAll("tbody tr"), r => r.TextContent.Contains("Тревога важная"));
                Assert.Contains(app.FindAll("tbody tr"), r => r.TextContent.Contains("Тревога неважная"));
            }, Wait);

            // The filter button is found by its localized title, so the test holds in whatever
            // language the resources supply.
            await app.FindAll("button").Single(b => b.GetAttribute("title") == L.AlertsMonitor__Filter_Title_LevelD).ClickAsync(new());

            // After the click the importance-3 alert leaves the table while the importance-0 one
            // stays.
            app.WaitForAssertion(() => Assert.DoesNotContain(app.FindAll("tbody tr"), r => r.TextContent.Contains("Тревога важная")), Wait);
            Assert.Contains(app.FindAll("tbody tr"), r => r.TextContent.Contains("Тревога неважная"));
        }
        finally
        {
            // Runs even when an assertion failed, so the alerts never linger into other tests.
            await WebApiHost.Sql("DELETE FROM oik_alerts WHERE alert_id = @a OR alert_id = @b", ("a", high), ("b", low));
        }
    }

    [Fact]
    public async Task EventsArchive_ShowsTheEventsOfTheDay_AndTheNoteOfOne()
    {
        // A random 16-byte elix key ties the event row to its note and to the cleanup.
        var elix = new byte[16];
        Random.Shared.NextBytes(elix);
        // The event is timed one minute before now; rec_text and name both carry the text the row
        // is later found by.
        await WebApiHost.Sql(
            "INSERT INTO oik_event_log_elix (elix, update_time, rec_type, rec_type_name, rec_state, rec_text, name, tma_str) " +
            "VALUES (@elix, @time, 1, @typeName, 0, @text, @text, '1:2:3')",
            ("elix", elix), ("time", DateTime.Now.AddMinutes(-1)), ("typeName", "Изменение состояния"), ("text", "Событие клиента"));
        // The note refers to the event by the same elix.
        await WebApiHost.Sql("INSERT INTO oik_event_log_notes (elix, note_comment, note_time) VALUES (@elix, @comment, now())",
            ("elix", elix), ("comment", "Заметка клиента"));
        try
        {
            await using var client = await _host.Client("operator", "op");
            var app = client.Open("/events-archive");
            // The Refresh button appearing shows the archive page has rendered.
            app.WaitForAssertion(() => app.FindAll("button").Single(b => b.GetAttribute("title") == L.EventsArchive_Refresh), Wait);

            // The archive loads its rows on Refresh; the test clicks it and then waits for the
            // event's row.
            await app.FindAll("button").Single(b => b.GetAttribute("title") == L.EventsArchive_Refresh).ClickAsync(new());

            app.WaitForAssertion(() => app.FindAll("tbody tr").Single(r => r.TextContent.Contains("Событие клиента")), Wait);
            // The row's notes editor shows its note.
            await app.FindAll("tbody tr").Single(r => r.TextContent.Contains("Событие клиента"))
                .QuerySelectorAll("button").Single(b => b.GetAttribute("title") == L.EventsArchive__Notes_OpenEditor).ClickAsync(new());

            // The editor shows the note as the value attribute of an input, not as text content.
            app.WaitForAssertion(() => Assert.Contains(app.FindAll("input"), i => i.GetAttribute("value") == "Заметка клиента"), Wait);
        }
        finally
        {
            // Notes are removed first, then the event they refer to by elix.
            await WebApiHost.Sql("DELETE FROM oik_event_log_notes WHERE elix = @elix", ("elix", elix));
            await WebApiHost.Sql("DELETE FROM oik_event_log_elix WHERE elix = @elix", ("elix", elix));
        }
    }

    /// <summary>
    /// Each row gives a doc_type, the table holding that type's content, and the content stored as
    /// UTF-8 bytes.
    /// </summary>
    [Theory]
    [InlineData(6, "oik_doc_pdf", "%PDF-1.4 клиент")]
    [InlineData(3, "oik_doc_report", "<Report Name=\"Тест\" Title=\"Отчёт клиента\"><DataSources><SqlDataSource Name=\"ds\" " +
                                     "ProviderName=\"Npgsql\" ConnectionString=\"localOik\" SelectCommand=\"SELECT 4242 AS answer\" /></DataSources></Report>")]
    [InlineData(4, "oik_doc_excel_dashboard", "PK книга")]
    [InlineData(2, "oik_doc_svg", "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"200\" height=\"100\"><rect width=\"200\" height=\"100\" fill=\"#00FF00\"/></svg>")]
    public async Task Documents_TheCatalogueOpensEachDocumentsPage(int docType, string table, string content)
    {
        var id = Guid.NewGuid();
        var bytes = System.Text.Encoding.UTF8.GetBytes(content);
        // The catalogue row; its name carries the type code so each theory row finds its own link.
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, @type, @name, 1)", ("id", id), ("type", docType), ("name", $"Документ клиента {docType}"));
        await WebApiHost.Sql($"INSERT INTO {table} (id, content) VALUES (@id, @content)", ("id", id), ("content", bytes));
        try
        {
            await using var client = await _host.Client("operator", "op");
            var app = client.Open("/documents");
            // The catalogue loads asynchronously, so the test waits for its link to appear.
            app.WaitForAssertion(() => Assert.Contains(app.FindAll("a"), a => a.TextContent.Contains($"Документ клиента {docType}")), Wait);

            await client.Follow(app.FindAll("a").First(a => a.TextContent.Contains($"Документ клиента {docType}")));

            app.WaitForAssertion(() =>
            {
                switch (docType)
                {
                    case 6: // the PDF viewer with the document's bytes
                        // The viewer's download link is a data address whose tail is the stored
                        // bytes in Base64.
                        Assert.EndsWith(Convert.ToBase64String(bytes), app.Find(".k-pdf-viewer a[download]").GetAttribute("href"));
                        break;
                    case 3: // the report rendered with its data
                        Assert.Contains("<td>4242</td>", app.Find(".trv-report-page").InnerHtml);
                        break;
                    case 4: // the spreadsheet's host, then the script given the workbook (after that render)
                        app.Find("#spreadsheet");
                        break;
                    case 2: // the SVG's canvas, then its drawing (fitted to the window)
                        Assert.NotEmpty(app.FindComponents<SkiaSharp.Views.Blazor.SKCanvasView>());
                        break;
                }
            }, Wait);
            if (docType == 4)
            {
                // InitSpreadsheet is called after the render, outside the renders WaitForAssertion
                // reacts to. The loop therefore polls up to 100 times, 100 ms apart (about 10 s),
                // for the first call.
                for (var i = 0; i < 100 && client.JSInterop.Invocations["InitSpreadsheet"].Count == 0; i++) await Task.Delay(100);
                // The workbook bytes are passed as the call's second argument, equal to what was
                // stored.
                Assert.Equal(bytes, (byte[])client.JSInterop.Invocations["InitSpreadsheet"][0].Arguments[1]);
            }
            if (docType == 2)
            {
                var canvas = await PaintCanvas(app);
                // (200, 150) is the centre of the 400 x 300 canvas PaintCanvas reports. The 200 x
                // 100 green rectangle, fitted to the window, covers it in Lime (#00FF00).
                canvas.WaitForAssertion(() => Assert.Equal(SkiaSharp.SKColors.Lime, Pixel(canvas.Find("img"), 200, 150)), Wait);
            }
        }
        finally
        {
            // The content row goes first, then the catalogue row of the same id.
            await WebApiHost.Sql($"DELETE FROM {table} WHERE id = @id", ("id", id));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", id));
        }
    }

    /// <summary>
    /// Two documents of one kind opened in turn: the second opening must replace the first one's
    /// content.
    /// </summary>
    [Theory]
    [InlineData(6, "oik_doc_pdf", "pdf")]
    [InlineData(4, "oik_doc_excel_dashboard", "excel")]
    public async Task Documents_OpenedOneAfterAnotherOfTheSameKind_ShowTheirOwnContent(int docType, string table, string route)
    {
        var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
        // The contents differ only by their number, so each pass can tell which document it got.
        var contents = new[] { 1, 2 }.Select(n => System.Text.Encoding.UTF8.GetBytes(docType == 4 ? $"PK книга {n}" : $"%PDF-1.4 {n}")).ToArray();
        for (var i = 0; i < 2; i++)
        {
            await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, @type, @name, 1)", ("id", ids[i]), ("type", docType), ("name", $"Документ {i}"));
            await WebApiHost.Sql($"INSERT INTO {table} (id, content) VALUES (@id, @content)", ("id", ids[i]), ("content", contents[i]));
        }
        try
        {
            await using var client = await _host.Client("operator", "op");
            // The first document is opened directly by its route and id, not through the
            // catalogue.
            var app = client.Open($"/{route}/{ids[0]}");
            for (var i = 0; i < 2; i++)
            {
                if (i > 0)
                    await app.InvokeAsync(() => client.Services.GetRequiredService<NavigationManager>().NavigateTo($"/{route}/{ids[1]}"));
                app.WaitForAssertion(() =>
                {
                    switch (docType)
                    {
                        case 6:
                            Assert.EndsWith(Convert.ToBase64String(contents[i]), app.Find(".k-pdf-viewer a[download]").GetAttribute("href"));
                            break;
                        case 4:
                            // Each opening calls InitSpreadsheet once: the first pass expects 1
                            // call, the second 2, with index i holding that pass's bytes.
                            Assert.Equal(i + 1, client.JSInterop.Invocations["InitSpreadsheet"].Count);
                            Assert.Equal(contents[i], (byte[])client.JSInterop.Invocations["InitSpreadsheet"][i].Arguments[1]);
                            break;
                    }
                }, Wait);
            }
        }
        finally
        {
            foreach (var id in ids)
            {
                await WebApiHost.Sql($"DELETE FROM {table} WHERE id = @id", ("id", id));
                await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", id));
            }
        }
    }

    [Fact]
    public async Task Maps_OpenedOneAfterAnother_ShowTheSecond()
    {
        // The ranges 720000–720999 and 721000–721999 never overlap, so the two ids always differ.
        // Their zooms are 10 and 11.
        var maps = new[] { 720000 + Random.Shared.Next(1000), 721000 + Random.Shared.Next(1000) };
        for (var i = 0; i < 2; i++)
            await WebApiHost.Sql("INSERT INTO oik_map (mapid, centerlatitude, centerlongitude, zoom) VALUES (@id, 55.75, 37.62, @zoom)", ("id", maps[i]), ("zoom", 10 + i));
        try
        {
            await using var client = await _host.Client("operator", "op");
            var app = client.Open($"/maps/{maps[0]}");
            // The page's tile addresses carry the zoom level, so "/10/" marks the first map.
            app.WaitForAssertion(() => Assert.Contains("openstreetmap.org/10/", app.Find("main").InnerHtml), Wait);

            await app.InvokeAsync(() => client.Services.GetRequiredService<NavigationManager>().NavigateTo($"/maps/{maps[1]}"));

            // "/11/" shows the second map replaced the first after the in-place navigation.
            app.WaitForAssertion(() => Assert.Contains("openstreetmap.org/11/", app.Find("main").InnerHtml), Wait);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_map WHERE mapid = @a OR mapid = @b", ("a", maps[0]), ("b", maps[1]));
        }
    }

    [Fact]
    public async Task TmTree_TheAccumsPageIsWhereTheHomePageReturnsTo()
    {
        await using var client = await _host.Client("operator", "op");
        // Opens the accumulators page of channel 1, RTU 2 directly by its address.
        var app = client.Open("/tm-tree/1/2/c");
        app.WaitForAssertion(() => Assert.Contains(L.TmTree_Breadcrumb_Accums, app.Find("main").TextContent), Wait);

        await app.InvokeAsync(() => client.Services.GetRequiredService<NavigationManager>().NavigateTo("/"));

        // The home page offers a link back to the address of the last opened page.
        app.WaitForAssertion(() => Assert.Contains(app.FindAll("main a"), a => a.GetAttribute("href") == "/tm-tree/1/2/c"), Wait);
    }

    /// <summary>
    /// Each row: a page address with optional {list} or {map} placeholders, the resource names of a
    /// filter checkbox and its apply button (null for none), and text the page's main area must
    /// contain.
    /// </summary>
    [Theory]
    [InlineData("/tm-status-lookup", nameof(L.TmTag_Flag_TmCtrlPresent), nameof(L.Button_ApplyStatusesFilter), "Выключатель В-1")]
    [InlineData("/tm-analog-lookup", nameof(L.TmLookup_NoTmClass), nameof(L.Button_ApplyAnalogsFilter), "Ia")]
    [InlineData("/tm-tag-list/{list}", null, null, "Выключатель В-1")]
    [InlineData("/chart/2-1-2-4", null, null, "Ia")]
    [InlineData("/placards", null, null, "Плакат клиента")]
    [InlineData("/about", null, null, "{version}")]
    [InlineData("/whats-new", null, null, "Что нового")]
    [InlineData("/sa/alerts", null, null, "Тревога клиента")]
    [InlineData("/maps/{map}", null, null, "openstreetmap.org/10/619/320")]
    public async Task Pages_ShowTheirData(string uri, string filter, string apply, string expected)
    {
        // Every row seeds all of the data, whichever page it opens: an alert, a map, a tag list
        // and a placard.
        var alert = Guid.NewGuid().ToByteArray();
        await WebApiHost.InsertAlert(alert, 2, "Тревога клиента", new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Status, 1, 2, 3));
        var map = 710000 + Random.Shared.Next(1000);
        await WebApiHost.Sql("INSERT INTO oik_map (mapid, centerlatitude, centerlongitude, zoom) VALUES (@id, 55.75, 37.62, 10)", ("id", map));
        var list = Guid.NewGuid();
        // The list's JSON holds status addresses in their integer form from ToInteger.
        var tags = "{\"Statuses\":[" + new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Status, 1, 2, 3).ToInteger() + "]}";
        await WebApiHost.Sql("INSERT INTO oik_tmtag_list (id, name, ownerid, ispublic, tags) VALUES (@id, @name, 1, false, @tags::json)",
            ("id", list), ("name", "Список клиента"), ("tags", tags));
        // The placard is later deleted by this random object number in 820000–820999.
        var placardObject = 820000 + Random.Shared.Next(1000);
        var api = await _host.Api.SignIn("operator", "op");
        await api.PostAsJsonAsync("/api/placards/add",
            new { typId = 1, idx = 1, comm = "Плакат клиента", sch = 1, typ = 1, obj = placardObject, sc = 1.0, pos = 0, eq = "В-1" });
        try
        {
            await using var client = await _host.Client("operator", "op");
            // The placeholders become the ids seeded above.
            var app = client.Open(uri.Replace("{list}", list.ToString()).Replace("{map}", map.ToString()));
            if (filter != null)
            {
                // The resource names are resolved to their localized text at run time. The
                // checkbox inside the matching label is ticked, then the apply button is clicked.
                var label = L.ResourceManager.GetString(filter);
                app.WaitForAssertion(() => app.FindAll("label").Single(l => l.TextContent.Trim() == label), Wait);
                app.FindAll("label").Single(l => l.TextContent.Trim() == label).QuerySelector("input")!.Change(true);
                await app.FindAll("button").Single(b => b.TextContent == L.ResourceManager.GetString(apply)).ClickAsync(new());
            }

            // "{version}" becomes the client assembly's version, which the about page is expected
            // to show.
            expected = expected.Replace("{version}", typeof(Web.ClientX.App).Assembly.GetName().Version!.ToString());
            app.WaitForAssertion(() => Assert.Contains(expected, app.Find("main").InnerHtml), Wait);
            // The tag list must also show the status's live caption, read from the store as in the
            // tm-tree test.
            if (uri.StartsWith("/tm-tag-list"))
            {
                var caption = StatusValue() == 1 ? Tm.Interfaces.TmStatus.DefaultCaptionOn : Tm.Interfaces.TmStatus.DefaultCaptionOff;
                Assert.Contains(caption, app.FindAll("tbody tr").Single(r => r.TextContent.Contains("Выключатель В-1")).TextContent);
            }
        }
        finally
        {
            // Each seeded row is removed by the key it was inserted with; the placard by its
            // object number.
            await WebApiHost.Sql("DELETE FROM oik_tmtag_list WHERE id = @id", ("id", list));
            await WebApiHost.Sql("DELETE FROM oik_placards_active WHERE tob_object = @obj", ("obj", placardObject));
            await WebApiHost.Sql("DELETE FROM oik_alerts WHERE alert_id = @id", ("id", alert));
            await WebApiHost.Sql("DELETE FROM oik_map WHERE mapid = @id", ("id", map));
        }
    }

    [Fact]
    public async Task TmTagList_ChosenAgainAfterGoingBackToTheListsPage_ShowsItsTags()
    {
        var list = Guid.NewGuid();
        var tags = "{\"Statuses\":[" + new Tm.Interfaces.TmAddr(Tm.Interfaces.TmType.Status, 1, 2, 3).ToInteger() + "]}";
        await WebApiHost.Sql("INSERT INTO oik_tmtag_list (id, name, ownerid, ispublic, tags) VALUES (@id, @name, 1, false, @tags::json)",
            ("id", list), ("name", "Список снова"), ("tags", tags));
        try
        {
            await using var client = await _host.Client("operator", "op");
            var app = client.Open($"/tm-tag-list/{list}");
            app.WaitForAssertion(() => Assert.Contains("Выключатель В-1", app.Find("main").InnerHtml), Wait);

            // back to the lists page without a list (the browser's Back), then the same list from the side bar
            await app.InvokeAsync(() => client.Services.GetRequiredService<NavigationManager>().NavigateTo("/tm-tag-list"));
            // The select-a-list prompt shows the lists page rendered without a chosen list.
            app.WaitForAssertion(() => Assert.Contains(L.TmTagLists_SelectList, app.Find("main").TextContent), Wait);
            // Single requires exactly one link in the main area with the list's name.
            await client.Follow(app.FindAll("main a").Single(a => a.TextContent == "Список снова"));

            // Picking the same list again must show its tags once more.
            app.WaitForAssertion(() => Assert.Contains("Выключатель В-1", app.Find("main").InnerHtml), Wait);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_tmtag_list WHERE id = @id", ("id", list));
        }
    }

    [Fact]
    public async Task SchemeAndCimScheme_AreDrawnWithTheLiveValueOfTheirBoards()
    {
        var schemeDoc = Guid.NewGuid();
        var cimDoc = Guid.NewGuid();
        var schemeId = 610000 + Random.Shared.Next(1000);
        // A board (Modus element 45; CIM node Board) lit green while its status is on, magenta while off.
        const string scheme = "{\"Version\":\"1\",\"Pages\":[{\"Title\":\"Схема клиента\",\"BgCol\":\"FFFFFF\",\"SizeX\":200,\"SizeY\":100," +
                              "\"Types\":[{\"Id\":45,\"I\":[{\"Id\":7,\"X1\":0,\"Y1\":0,\"X2\":200,\"Y2\":100,\"OnBgCol\":\"00FF00\",\"OffBgCol\":\"FF00FF\"}]}]}]}";
        const string cim = "<root SchemeStyleKey=\"Builtin1\" Sheet=\"200;100\"><nodes><n Key=\"7\" NodeClassId=\"Board\" Loc=\"0 0\" Width=\"200\" " +
                           "Height=\"100\" OnBgColor=\"#00FF00\" OffBgColor=\"#FF00FF\"><bindings><i type=\"MainTmStatus\" tma=\"1:2:3\" /></bindings></n></nodes></root>";
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, 1, @name, 1)", ("id", schemeDoc), ("name", "Схема клиента"));
        // The scheme's JSON is cast to json in SQL; scheme_id links it to the bindings row.
        await WebApiHost.Sql("INSERT INTO oik_doc_scheme (id, scheme_id, content_json) VALUES (@id, @sch, @json::json)", ("id", schemeDoc), ("sch", schemeId), ("json", scheme));
        // tob_object 7 is the board element's Id, so this binding ties the board to status 1:2:3.
        await WebApiHost.Sql("INSERT INTO oik_sch_bindings (binding_type, tob_scheme, tob_type, tob_object, tma, tma_type) VALUES (4, @sch, 0, 7, @tma, 1)",
            ("sch", schemeId), ("tma", new Web.ClientX.Models.Tm.TmAddr(Web.ClientX.Models.Tm.TmType.Status, 1, 2, 3).ToTma()));
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, 88, @name, 1)", ("id", cimDoc), ("name", "CIM клиента"));
        // The CIM scheme carries its binding inside its node, so it needs no bindings row.
        await WebApiHost.Sql("INSERT INTO oik_doc_cim_scheme (id, content) VALUES (@id, @content)", ("id", cimDoc), ("content", System.Text.Encoding.UTF8.GetBytes(cim)));
        try
        {
            // The scheme stays at its default place (origin, scale 1); the CIM scheme fits the window.
            await using var schemeClient = await _host.Client("operator", "op");
            // Each page gets its own client and canvas; both are checked after each flip.
            var schemeCanvas = await PaintCanvas(schemeClient.Open($"/scheme/{schemeDoc}"));
            await using var cimClient = await _host.Client("operator", "op");
            var cimCanvas = await PaintCanvas(cimClient.Open($"/cim/{cimDoc}"));

            // The first pass checks the colour for the current value; the second sends the
            // opposite command through the API first and checks the new colour.
            for (var flip = 0; flip < 2; flip++)
            {
                if (flip > 0)
                    await (await _host.Api.SignIn("operator", "op")).PostAsJsonAsync("/api/actions/telecontrol", new { s = "1:2:3", cmd = StatusValue() == 1 ? "Off" : "On" });
                // The scheme sits at the origin at scale 1, so its 200 x 100 board covers (100,
                // 50), the board's centre.
                schemeCanvas.WaitForAssertion(() => Assert.Equal(BoardColor(), Pixel(schemeCanvas.Find("img"), 100, 50)), Wait);
                // The CIM scheme is fitted to the 400 x 300 canvas, so its board covers the canvas
                // centre (200, 150).
                cimCanvas.WaitForAssertion(() => Assert.Equal(BoardColor(), Pixel(cimCanvas.Find("img"), 200, 150)), Wait);
            }
        }
        finally
        {
            // Bindings and content rows go before the catalogue rows they belong to.
            await WebApiHost.Sql("DELETE FROM oik_sch_bindings WHERE tob_scheme = @sch", ("sch", schemeId));
            await WebApiHost.Sql("DELETE FROM oik_doc_scheme WHERE id = @id", ("id", schemeDoc));
            await WebApiHost.Sql("DELETE FROM oik_doc_cim_scheme WHERE id = @id", ("id", cimDoc));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @a OR id = @b", ("a", schemeDoc), ("b", cimDoc));
        }
    }

    [Fact]
    public async Task Scheme_WithALabelWithoutText_IsDrawn()
    {
        var doc = Guid.NewGuid();
        var schemeId = 630000 + Random.Shared.Next(1000);
        // A board (Modus element 45) lit while its status is on, and a label (12) with no text over it.
        const string scheme = "{\"Version\":\"1\",\"Pages\":[{\"Title\":\"Схема с меткой\",\"BgCol\":\"FFFFFF\",\"SizeX\":200,\"SizeY\":100,\"Types\":[" +
                              "{\"Id\":45,\"I\":[{\"Id\":7,\"X1\":0,\"Y1\":0,\"X2\":200,\"Y2\":100,\"OnBgCol\":\"00FF00\",\"OffBgCol\":\"FF00FF\"}]}," +
                              "{\"Id\":12,\"I\":[{\"Id\":8,\"X\":10,\"Y\":10}]}]}]}";
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, 1, @name, 1)", ("id", doc), ("name", "Схема с меткой"));
        await WebApiHost.Sql("INSERT INTO oik_doc_scheme (id, scheme_id, content_json) VALUES (@id, @sch, @json::json)", ("id", doc), ("sch", schemeId), ("json", scheme));
        await WebApiHost.Sql("INSERT INTO oik_sch_bindings (binding_type, tob_scheme, tob_type, tob_object, tma, tma_type) VALUES (4, @sch, 0, 7, @tma, 1)",
            ("sch", schemeId), ("tma", new Web.ClientX.Models.Tm.TmAddr(Web.ClientX.Models.Tm.TmType.Status, 1, 2, 3).ToTma()));
        try
        {
            await using var client = await _host.Client("operator", "op");
            var canvas = await PaintCanvas(client.Open($"/scheme/{doc}"));

            // The board colour at (100, 50) shows the scheme was painted despite the label without
            // text at (10, 10).
            canvas.WaitForAssertion(() => Assert.Equal(BoardColor(), Pixel(canvas.Find("img"), 100, 50)), Wait);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_sch_bindings WHERE tob_scheme = @sch", ("sch", schemeId));
            await WebApiHost.Sql("DELETE FROM oik_doc_scheme WHERE id = @id", ("id", doc));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", doc));
        }
    }

    [Fact]
    public async Task Scheme_WithAPictureItCannotDecode_IsDrawn()
    {
        var doc = Guid.NewGuid();
        var schemeId = 650000 + Random.Shared.Next(1000);
        // A board (Modus element 45) lit while its status is on, and a picture (9) whose bytes are no image format.
        const string scheme = "{\"Version\":\"1\",\"Images\":[{\"Hash\":\"p1\",\"B64\":\"AAAAAAAA\"}],\"Pages\":[{\"Title\":\"Схема с рисунком\",\"BgCol\":\"FFFFFF\"," +
                              "\"SizeX\":200,\"SizeY\":100,\"Types\":[{\"Id\":45,\"I\":[{\"Id\":7,\"X1\":0,\"Y1\":0,\"X2\":200,\"Y2\":100,\"OnBgCol\":\"00FF00\",\"OffBgCol\":\"FF00FF\"}]}," +
                              "{\"Id\":9,\"I\":[{\"Id\":8,\"X1\":10,\"Y1\":10,\"X2\":50,\"Y2\":50,\"Hash\":\"p1\"}]}]}]}";
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, 1, @name, 1)", ("id", doc), ("name", "Схема с рисунком"));
        await WebApiHost.Sql("INSERT INTO oik_doc_scheme (id, scheme_id, content_json) VALUES (@id, @sch, @json::json)", ("id", doc), ("sch", schemeId), ("json", scheme));
        await WebApiHost.Sql("INSERT INTO oik_sch_bindings (binding_type, tob_scheme, tob_type, tob_object, tma, tma_type) VALUES (4, @sch, 0, 7, @tma, 1)",
            ("sch", schemeId), ("tma", new Web.ClientX.Models.Tm.TmAddr(Web.ClientX.Models.Tm.TmType.Status, 1, 2, 3).ToTma()));
        try
        {
            await using var client = await _host.Client("operator", "op");
            var canvas = await PaintCanvas(client.Open($"/scheme/{doc}"));

            // (100, 75) lies on the board but outside the picture's box from (10, 10) to (50, 50),
            // so the board's colour shows there.
            canvas.WaitForAssertion(() => Assert.Equal(BoardColor(), Pixel(canvas.Find("img"), 100, 75)), Wait);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_sch_bindings WHERE tob_scheme = @sch", ("sch", schemeId));
            await WebApiHost.Sql("DELETE FROM oik_doc_scheme WHERE id = @id", ("id", doc));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", doc));
        }
    }

    [Fact]
    public async Task Scheme_SavedByAnOlderEditor_MovesItsTextByTheOldPadding()
    {
        var doc = Guid.NewGuid();
        // A text (Modus element 5) with a green background at (50, 50), saved by editor 5.9, older than 5.20.1.26:
        // at scale power 0 it moves 7 left and 5 up.
        const string scheme = "{\"Version\":\"1\",\"FullVersion\":\"5.9\",\"Pages\":[{\"Title\":\"Старая схема\",\"BgCol\":\"FFFFFF\",\"SizeX\":200,\"SizeY\":100," +
                              "\"Types\":[{\"Id\":5,\"I\":[{\"Id\":7,\"X\":50,\"Y\":50,\"T\":\"ЖЖЖЖ\",\"BgCol\":\"00FF00\"}]}]}]}";
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, 1, @name, 1)", ("id", doc), ("name", "Старая схема"));
        // The scheme id is random but no bindings row refers to it; the text's colour does not
        // depend on a status.
        await WebApiHost.Sql("INSERT INTO oik_doc_scheme (id, scheme_id, content_json) VALUES (@id, @sch, @json::json)", ("id", doc), ("sch", 660000 + Random.Shared.Next(1000)), ("json", scheme));
        try
        {
            await using var client = await _host.Client("operator", "op");
            var canvas = await PaintCanvas(client.Open($"/scheme/{doc}"));

            // Moved 7 left and 5 up from (50, 50), the text's background starts at (43, 45); (44,
            // 46) lies just inside that corner, left of and above (50, 50).
            canvas.WaitForAssertion(() => Assert.Equal(SkiaSharp.SKColors.Lime, Pixel(canvas.Find("img"), 44, 46)), Wait);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_doc_scheme WHERE id = @id", ("id", doc));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", doc));
        }
    }

    [Fact]
    public async Task SchemeScript_CopiesOneColourPropertyToAnother()
    {
        var doc = Guid.NewGuid();
        // The board has no colours of its own, so only the script below gives it one.
        const string scheme = "{\"Version\":\"1\",\"Pages\":[{\"Title\":\"Схема со скриптом\",\"BgCol\":\"FFFFFF\",\"SizeX\":200,\"SizeY\":100," +
                              "\"Types\":[{\"Id\":45,\"I\":[{\"Id\":7,\"X1\":0,\"Y1\":0,\"X2\":200,\"Y2\":100}]}]}]}";
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id) VALUES (@id, 1, @name, 1)", ("id", doc), ("name", "Схема со скриптом"));
        await WebApiHost.Sql("INSERT INTO oik_doc_scheme (id, scheme_id, content_json) VALUES (@id, @sch, @json::json)", ("id", doc), ("sch", 640000 + Random.Shared.Next(1000)), ("json", scheme));
        // The script sets BorderColor, copies it into BgColor via getElementProperty, and reports
        // BgColor in a toast.
        await WebApiHost.Sql("INSERT INTO oik_doc_calc_scripts (id, script, is_enabled) VALUES (@id, @script, true)", ("id", doc),
            ("script", "setElementProperty(7, 'BorderColor', '#112233');\nsetElementProperty(7, 'BgColor', getElementProperty(7, 'BorderColor'));\n" +
                       "showToast('Цвет фона ' + getElementProperty(7, 'BgColor'));"));
        try
        {
            await using var client = await _host.Client("operator", "op");
            var app = client.Open($"/scheme/{doc}");

            // The colour comes back as "#ff112233", the #112233 that was set with a full alpha
            // byte in front.
            app.WaitForAssertion(() => Assert.Contains("Цвет фона #ff112233", app.Markup), Wait);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_doc_calc_scripts WHERE id = @id", ("id", doc));
            await WebApiHost.Sql("DELETE FROM oik_doc_scheme WHERE id = @id", ("id", doc));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", doc));
        }
    }

    /// <summary>
    /// Lime while the status is 1 and Magenta otherwise, matching the boards' on and off colours
    /// 00FF00 and FF00FF.
    /// </summary>
    private SkiaSharp.SKColor BoardColor() => StatusValue() == 1 ? SkiaSharp.SKColors.Lime : SkiaSharp.SKColors.Magenta;

    /// <summary>The page's canvas once the browser has reported its size (400 x 300), which paints it.</summary>
    private static async Task<IRenderedComponent<SkiaSharp.Views.Blazor.SKCanvasView>> PaintCanvas(IRenderedComponent<Web.ClientX.App> app)
    {
        // Waits until the page has rendered its SkiaSharp canvas view; the first one found is
        // used.
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindComponents<SkiaSharp.Views.Blazor.SKCanvasView>()), Wait);
        var canvas = app.FindComponents<SkiaSharp.Views.Blazor.SKCanvasView>()[0];
        // The size report runs on the renderer's dispatcher, as the browser's resize callback
        // would.
        await app.InvokeAsync(() => canvas.Instance.OnSizeChanged(400, 300, 1));
        return canvas;
    }

    /// <summary>The pixel of the painted canvas image at the point.</summary>
    private static SkiaSharp.SKColor Pixel(AngleSharp.Dom.IElement image, int x, int y)
    {
        // The image's src is a data address; the part after its comma is the Base64 of the painted
        // PNG.
        var png = Convert.FromBase64String(image.GetAttribute("src")!.Split(',')[1]);
        using var bitmap = SkiaSharp.SKBitmap.Decode(png);
        return bitmap.GetPixel(x, y);
    }

    private int StatusValue()
    {
        // Same lock the store's writers take, so the value read is never one caught mid-update.
        lock (_server.Server.Store.Lock)
            return (int)_server.Server.Store.Find("status", 1, 2, 3).Value;
    }
}
