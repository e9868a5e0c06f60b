using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Shared;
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
        var refused = JObject.Parse(await (await _host.Api.Login("operator", "wrong")).Content.ReadAsStringAsync());
        var reason = (string)refused.SelectToken("errors.*[0]");
        await using var client = await _host.Client();
        var app = client.Open("/tm-tree");

        app.Find("#login-username").Change("operator");
        app.Find("#login-password").Change("wrong");
        await app.Find("form").SubmitAsync();
        app.WaitForAssertion(() => Assert.Contains(reason, app.Find("#login-error").TextContent), Wait);
        Assert.Null(client.Token);

        app.Find("#login-password").Change("op");
        await app.Find("form").SubmitAsync();
        app.WaitForAssertion(() => Assert.Contains("ПС Тестовая", app.Markup), Wait);
        Assert.NotNull(client.Token);
    }

    [Fact]
    public async Task TmTree_FromChannelsDownToAStatusWithItsValue()
    {
        await using var client = await _host.Client("operator", "op");
        var app = client.Open("/tm-tree");

        foreach (var name in new[] { "ПС Тестовая", "КП 2", L.TmTree_Breadcrumb_Statuses })
        {
            app.WaitForAssertion(() => Assert.Contains(app.FindAll("a"), a => a.TextContent.Trim() == name), Wait);
            await client.Follow(app.FindAll("a").Last(a => a.TextContent.Trim() == name));
        }

        var caption = StatusValue() == 1 ? Tm.Interfaces.TmStatus.DefaultCaptionOn : Tm.Interfaces.TmStatus.DefaultCaptionOff;
        app.WaitForAssertion(() =>
        {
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
        var before = StatusValue();
        var (_, _, statuses) = await client.Services.GetRequiredService<IOikHttpApi>().GetTmStatuses(1, 2);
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
                    d.AddAttribute(1, "TmStatus", statuses.Single());
                    d.CloseComponent();
                }));
                s.CloseComponent();
            }));
            b.CloseComponent();
        });
        app.WaitForAssertion(() => Assert.Contains("Выключатель В-1", app.Markup), Wait);

        if (!isDone)
        {
            Assert.DoesNotContain(app.FindAll("button"), button => button.TextContent == L.Scheme__TmStatus_TelecontrolHeader);
            Assert.Equal(before, StatusValue());
            return;
        }
        // The command waits for the confirmation dialog it opens.
        var command = app.FindAll("button").Single(button => button.TextContent == L.Scheme__TmStatus_TelecontrolHeader).ClickAsync(new());
        app.WaitForAssertion(() => Assert.Contains("Выключатель В-1", app.Find("#dialog-ok").ParentElement!.ParentElement!.TextContent), Wait);
        await app.Find("#dialog-ok").ClickAsync(new());
        await command;
        app.WaitForAssertion(() => Assert.Contains(L.Command_Issued, app.Markup), Wait);
        Assert.Equal(1 - before, StatusValue());
    }

    private int StatusValue()
    {
        lock (_server.Server.Store.Lock)
            return (int)_server.Server.Store.Find("status", 1, 2, 3).Value;
    }
}
