/*
 * Drives the web API over HTTP in-process through WebApiHost, signed in as the seeded operator and
 * viewer. It covers token sign-in and sign-out, how permissions and security settings gate
 * commands, the status codes of refused and missing requests, and the 400s of request validation.
 * Most tests share one host through the class fixture. Tests that need other settings build and
 * dispose a host of their own. Rows a test needs are inserted with WebApiHost.Sql and deleted in
 * finally. Telecontrol and Ack hold the command bodies the gating tests send.
 */
using System.Net;
using System.Net.Http.Json;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using Belbeno.Oik.Web.Infrastructure.Util;
using Belbeno.Oik.Web.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The rules the web API's jobs rest on: sign-in and tokens, the permissions and the security
/// settings that gate the commands, the refusals (401, 403, 404, 409) and the validators' rejects.
/// </summary>
[Collection("TmServer")]
public class WebApiRulesTests : IClassFixture<WebApiHost>
{
    /// <summary>
    /// Shared by this class's tests, with WebApiHost.ConfigureWebHost's default settings: commands
    /// and telecontrol allowed, anonymous access off.
    /// </summary>
    private readonly WebApiHost _host;

    public WebApiRulesTests(TmServerFixture server, WebApiHost host)
    {
        _host = host;
    }

    /// <summary>
    /// By default this sends the command "On" to status 1:2:3. The 409 test swaps in 1:2:99.
    /// </summary>
    private static Task<HttpResponseMessage> Telecontrol(HttpClient client, string status = "1:2:3", string command = "On")
        => client.PostAsJsonAsync("/api/actions/telecontrol", new { s = status, cmd = command });

    /// <summary>
    /// Acknowledges the single status 1:2:3.
    /// </summary>
    private static Task<HttpResponseMessage> Ack(HttpClient client)
        => client.PostAsJsonAsync("/api/actions/ack", new { s = new[] { "1:2:3" } });

    // Sign-in and tokens

    [Fact]
    public async Task WrongPassword_IsRefusedWithTheServersReason()
    {
        // Login posts without signing in, so the raw 401 response can be read.
        var response = await _host.Login("operator", "wrong");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        var error = JObject.Parse(await response.Content.ReadAsStringAsync());
        // The reason is the first entry under the empty key of "errors". Only its presence is
        // checked, not its text.
        Assert.False(string.IsNullOrEmpty((string)error["errors"]![""]![0]));
    }

    [Fact]
    public async Task WithoutToken_ApiAnswers401()
    {
        // A fresh client carries no Authorization header.
        var response = await _host.CreateClient().GetAsync("/api/tm-tree");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task AfterSignOut_TheTokenIsRefused()
    {
        var client = await _host.SignIn("operator", "op");

        // Logout is sent with the same bearer token. The next request with it must be 401, so the
        // token is refused server-side after sign-out.
        var logout = await client.PostAsync("/api/user/logout", null);
        var after = await client.GetAsync("/api/tm-tree");

        Assert.Equal(HttpStatusCode.OK, logout.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, after.StatusCode);
    }

    // Permissions and security settings

    [Fact]
    public async Task BlockingEvents_NeedsTheFlagsRight_AckAllTheAckRight()
    {
        var client = await _host.SignIn("operator", "op");

        // The operator is refused blocking a tag's events for an hour (403), while ack-all with an
        // empty body is allowed (200).
        var block = await client.PostAsJsonAsync("/api/actions/block-tag-events", new { tag = "#TC1:2:3", end = DateTime.Now.AddHours(1) });
        var ackAll = await client.PostAsJsonAsync("/api/actions/ack-all", new { });

        Assert.Equal(HttpStatusCode.Forbidden, block.StatusCode);
        Assert.Equal(HttpStatusCode.OK, ackAll.StatusCode);
    }

    /// <summary>
    /// A command needs the user's right and the host's settings: commands allowed, telecontrol allowed, and no anonymous user.
    /// </summary>
    [Theory]
    [InlineData("viewer", "v", "Security:AllowCommands", "true", HttpStatusCode.Forbidden, HttpStatusCode.Forbidden)]
    [InlineData("operator", "op", "Security:AllowCommands", "false", HttpStatusCode.Forbidden, HttpStatusCode.Forbidden)]
    [InlineData("operator", "op", "Security:AllowTelecontrol", "false", HttpStatusCode.Forbidden, HttpStatusCode.OK)]
    [InlineData("", "", "Security:AllowAnonymous", "true", HttpStatusCode.Forbidden, HttpStatusCode.Forbidden)]
    public async Task Commands_AreGatedByTheRightAndTheSettings(string user, string password, string setting, string value,
        HttpStatusCode telecontrol, HttpStatusCode ack)
    {
        // Each row changes one setting on a host of its own. AllowTelecontrol=false refuses
        // telecontrol but leaves ack at 200. AllowCommands=false refuses both. The viewer is
        // refused both even with commands allowed.
        using var host = new WebApiHost { Settings = { [setting] = value } };
        // SignIn asserts that the login answered 200 before any command is sent. In the anonymous
        // row this holds with empty credentials.
        var client = await host.SignIn(user, password);

        Assert.Equal(telecontrol, (await Telecontrol(client)).StatusCode);
        Assert.Equal(ack, (await Ack(client)).StatusCode);
    }

    [Fact]
    public async Task AnonymousAccess_ServesRequestsWithoutToken()
    {
        using var host = new WebApiHost { Settings = { ["Security:AllowAnonymous"] = "true" } };
        var client = host.CreateClient();

        // No token is set on this client, yet both requests must answer 200 on a host with
        // anonymous access on.
        var user = await WebApiHost.GetJson(client, "/api/user");
        var channels = await WebApiHost.GetJson(client, "/api/tm-tree");

        Assert.False((bool)user["isLoggedIn"]);
        // The anonymous user reports p with all bits set (ulong.MaxValue). The first channel's
        // name comes from the test seed.
        Assert.Equal(ulong.MaxValue, (ulong)user["p"]);
        Assert.Equal("ПС Тестовая", (string)channels["ch"]![0]!["n"]);
    }

    [Fact]
    public void Permissions_NeedBothTheAccessFlagAndTheUsersRight()
    {
        var user = new TmUserInfo(1, "operator", "", 0, TmUserPermissions.CONTR_HEAD | TmUserPermissions.SET_STATUS | TmUserPermissions.ACKNOWLEDGE);

        // The user holds CONTR_HEAD, SET_STATUS and ACKNOWLEDGE, but only AccessTm and
        // AccessSetStatus are passed.
        var permissions = UserPermissionsUtil.PrepareUserPermissions(TmSecurityAccessFlags.AccessTm | TmSecurityAccessFlags.AccessSetStatus, user);

        // The expected value has no telecontrol bit, since AccessTelecontrol is not passed.
        // SetStatus has both its flag and its right. Ack comes from ACKNOWLEDGE with no access
        // flag passed for it.
        Assert.Equal(UserPermissions.Tm | UserPermissions.SetStatus | UserPermissions.Ack, permissions);
    }

    [Fact]
    public void Documents_AreReadByOwnerGroupOrRight()
    {
        // The service is resolved from a scope of the shared host's container and is disposed with
        // the scope.
        using var scope = _host.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<UserService>();
        // All three users carry 5 and 7 in the same places and differ only in their permission.
        var plain = new UserInfo(true, 5, 7, "u", "", UserPermissions.None);
        var group = new UserInfo(true, 5, 7, "u", "", UserPermissions.ReadGroupDocuments);
        var collective = new UserInfo(true, 5, 7, "u", "", UserPermissions.ReadCollectiveDocuments);

        // A first argument equal to the user's 5 reads with no right. A second argument matching
        // the user's 7 reads only with ReadGroupDocuments, and 8 does not. A null pair reads with
        // ReadCollectiveDocuments, but an owner 6 with no group does not.
        Assert.True(service.CanReadDocument(5, null, plain));
        Assert.False(service.CanReadDocument(6, 7, plain));
        Assert.True(service.CanReadDocument(6, 7, group));
        Assert.False(service.CanReadDocument(6, 8, group));
        Assert.True(service.CanReadDocument(null, null, collective));
        Assert.False(service.CanReadDocument(6, null, collective));
    }

    // Refusals

    [Fact]
    public async Task Telecontrol_OfAStatusWithoutIt_Is409WithTheReason()
    {
        var client = await _host.SignIn("operator", "op");

        // The API answers 409 when the telecontrol of this status is refused.
        var response = await Telecontrol(client, "1:2:99");

        Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
        var problem = JObject.Parse(await response.Content.ReadAsStringAsync());
        // The problem's title is the API's fixed text for telecontrol errors.
        Assert.Equal("Ошибка ТУ", (string)problem["title"]);
    }

    [Fact]
    public async Task Document_OfAnotherUser_Is403_AMissingOne404()
    {
        var id = Guid.NewGuid();
        // A type 6 document of user 1 in group 99. The 403 below holds only while the seeded
        // viewer is neither that user nor in that group.
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id, group_id) VALUES (@id, 6, @name, 1, 99)",
            ("id", id), ("name", "Чужой документ"));
        try
        {
            var viewer = await _host.SignIn("viewer", "v");

            // An existing id gives 403 and a random one 404, so a refusal is told apart from a
            // missing row.
            Assert.Equal(HttpStatusCode.Forbidden, (await viewer.GetAsync($"/api/documents/{id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await viewer.GetAsync($"/api/documents/{Guid.NewGuid()}")).StatusCode);
        }
        finally
        {
            // Runs in finally so a failed assert leaves no row behind for later runs.
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", id));
        }
    }

    [Fact]
    public async Task SchemePlacards_OfAnotherUsersScheme_Are403()
    {
        var id = Guid.NewGuid();
        // A type 1 document of user 1, given a scheme row below. The two rows are deleted in
        // reverse order of insertion.
        await WebApiHost.Sql("INSERT INTO oik_doc (id, doc_type, name, user_id, group_id) VALUES (@id, 1, @name, 1, 99)",
            ("id", id), ("name", "Схема оператора"));
        await WebApiHost.Sql("INSERT INTO oik_doc_scheme (id, scheme_id) VALUES (@id, 700123)", ("id", id));
        try
        {
            var viewer = await _host.SignIn("viewer", "v");
            var owner = await _host.SignIn("operator", "op");

            Assert.Equal(HttpStatusCode.Forbidden, (await viewer.GetAsync($"/api/scheme/{id}/placards/1")).StatusCode);
            // The operator gets 200 for the same scheme as its owner, so the viewer's 403 comes
            // from ownership, not from the request.
            Assert.Equal(HttpStatusCode.OK, (await owner.GetAsync($"/api/scheme/{id}/placards/1")).StatusCode);
        }
        finally
        {
            await WebApiHost.Sql("DELETE FROM oik_doc_scheme WHERE id = @id", ("id", id));
            await WebApiHost.Sql("DELETE FROM oik_doc WHERE id = @id", ("id", id));
        }
    }

    [Fact]
    public async Task MissingRows_Are404()
    {
        var client = await _host.SignIn("operator", "op");

        // A random list id, a random plan chart id and a placard number absent from the seed each
        // give 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/tm/lists/{Guid.NewGuid()}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/plan-charts/{Guid.NewGuid()}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/placards/987654.svg")).StatusCode);
    }

    [Fact]
    public async Task TopologyRequest_WithoutTheTopologyService_Is502()
    {
        var client = await _host.SignIn("operator", "op");

        // No topology service answers on the shared host, so the API returns 502 Bad Gateway.
        var response = await client.GetAsync($"/api/model/topology-trace?id={Guid.NewGuid()}&tt=1");

        Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
    }

    // Validators

    [Fact]
    public async Task Validators_RejectIncompleteRequestsWith400()
    {
        var client = await _host.SignIn("operator", "op");

        // Each request lacks one required part: cmd, the tag list, the alert id, or the login's
        // credentials. The last is sent on a fresh client without a token.
        var noCommand = await client.PostAsJsonAsync("/api/actions/telecontrol", new { s = "1:2:3" });
        var noTags = await client.GetAsync("/api/tm/values");
        var noAlertId = await client.PostAsJsonAsync("/api/actions/remove-alert", new { });
        var noUser = await _host.CreateClient().PostAsJsonAsync("/api/user/login", new { username = "", password = "" });

        Assert.Equal(HttpStatusCode.BadRequest, noCommand.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, noTags.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, noAlertId.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, noUser.StatusCode);
    }

    [Fact]
    public async Task BadAddress_Is400WithTheAddress()
    {
        var client = await _host.SignIn("operator", "op");

        // "abc" cannot be parsed as an address.
        var response = await client.GetAsync("/api/tm?s=abc");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // The body is read with a capital "Detail", unlike "title" in the 409 test. JObject
        // indexing is case-sensitive.
        Assert.Equal("abc", (string)JObject.Parse(await response.Content.ReadAsStringAsync())["Detail"]);
    }
}
