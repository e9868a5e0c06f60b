using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Npgsql;
using Xunit;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The web API (016) as its Program wires it, in-process, against the TM server stand-in of the
/// "TmServer" collection and the database; settings can be overridden per host.
/// </summary>
// Any type of the web API assembly names its entry point (009 has a Program too).
public sealed class WebApiHost : WebApplicationFactory<Belbeno.Oik.Web.Features.Alerts.AlertsController>
{
    /// <summary>Settings over the tests' defaults (e.g. "Security:AllowCommands").</summary>
    public Dictionary<string, string> Settings { get; init; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("Tm:Host", ".");
        builder.UseSetting("Tm:Server", "TMS");
        builder.UseSetting("Tm:AccessFlags", "AccessTm, AccessSetStatus, AccessSetAnalog, AccessTelecontrol, AccessRetro, AccessEvents");
        builder.UseSetting("Security:AllowAnonymous", "false");
        builder.UseSetting("Security:AllowCommands", "true");
        builder.UseSetting("Security:AllowTelecontrol", "true");
        foreach (var (key, value) in Settings) builder.UseSetting(key, value);
    }

    public async Task<HttpResponseMessage> Login(string user, string password)
    {
        return await CreateClient().PostAsJsonAsync("/api/user/login", new { username = user, password });
    }

    /// <summary>A client signed in as the user (the test seed's operator/op or viewer/v).</summary>
    public async Task<HttpClient> SignIn(string user, string password)
    {
        var response = await Login(user, password);
        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        var token = JObject.Parse(await response.Content.ReadAsStringAsync())["token"]!.ToString();
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    public static async Task<JToken> GetJson(HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        return JToken.Parse(await response.Content.ReadAsStringAsync());
    }

    /// <summary>Runs one SQL statement on the database with its values as parameters.</summary>
    public static async Task Sql(string sql, params (string name, object value)[] parameters)
    {
        await using var connection = new NpgsqlConnection(
            $"Host={Env("OIK_DB_HOST", "127.0.0.1")};Port={Env("OIK_DB_PORT", "5432")};Database={Env("OIK_DB_NAME", "oikdb")};" +
            $"Username={Env("OIK_DB_USER", "oik")};Password={Env("OIK_DB_PASSWORD", "oik")}");
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>An alert of the tag at the address (a status or an analog), raised now.</summary>
    public static Task InsertAlert(byte[] id, int importance, string name, Belbeno.Oik.Tm.Interfaces.TmAddr addr,
        bool active = true, bool unack = false) =>
        Sql("INSERT INTO oik_alerts (alert_id, importance, active, unack, on_time, name, tm_type, tma) " +
            "VALUES (@id, @importance, @active, @unack, now(), @name, @type, @tma)",
            ("id", id), ("importance", (short)importance), ("active", active), ("unack", unack), ("name", name),
            ("type", unchecked((short)(addr.Type == Belbeno.Oik.Tm.Interfaces.TmType.Analog
                ? Belbeno.Oik.Tm.Native.Interfaces.TmNativeDefs.TmDataTypes.Analog
                : Belbeno.Oik.Tm.Native.Interfaces.TmNativeDefs.TmDataTypes.Status))),
            ("tma", addr.ToTma()));

    /// <summary>The first column of the first row of a query with its values as parameters.</summary>
    public static async Task<object> SqlScalar(string sql, params (string name, object value)[] parameters)
    {
        await using var connection = new NpgsqlConnection(
            $"Host={Env("OIK_DB_HOST", "127.0.0.1")};Port={Env("OIK_DB_PORT", "5432")};Database={Env("OIK_DB_NAME", "oikdb")};" +
            $"Username={Env("OIK_DB_USER", "oik")};Password={Env("OIK_DB_PASSWORD", "oik")}");
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return await command.ExecuteScalarAsync();
    }

    private static string Env(string name, string defaultValue) =>
        Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : defaultValue;
}
