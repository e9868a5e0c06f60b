using Bunit;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The web client's (005) jobs as a user sees them: its pages rendered through its own services, calling the
/// web API (016) over the TM server stand-in and the database.
/// </summary>
[Collection("TmServer")]
public class WebClientTests : IClassFixture<WebClientHost>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    private readonly WebClientHost _host;

    public WebClientTests(TmServerFixture server, WebClientHost host)
    {
        _host = host;
    }

    [Fact]
    public async Task SignIn_WrongPasswordShowsTheServersReason_ThenTheRightOneOpensThePage()
    {
        var reason = (string)JObject.Parse(await (await _host.Api.Login("operator", "wrong")).Content.ReadAsStringAsync())["errors"]!.First!.First![0];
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
}
