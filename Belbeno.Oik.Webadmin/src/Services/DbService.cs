/*
 * Loads and saves one JSON settings record, kept in table oik_itembynumid under the fixed id 100.
 * Each call opens its own RbsSqlConnection from the injected connection's credentials and the
 * given pipe name, and disposes it when the call ends. Reading uses a colour converter, and a
 * missing row yields default settings. Saving first checks whether the row exists, then updates or
 * inserts it. Exists wraps a caller-supplied FROM clause in a PostgreSQL exists query.
 */
using System.Drawing;
using Dapper;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Npgsql;
using Newtonsoft.Json;

namespace Belbeno.Oik.Webadmin.Services;

public class DbService : IDbService
{
    private readonly IOikConnection _oikConn;

    public DbService(IOikConnection oikConn)
    {
        _oikConn = oikConn;
    }

    public async Task<RbsComplexSettings> GetComplexSettings(string pipeName)
    {
        await using RbsSqlConnection conn = new(_oikConn.EncodedCredentials, pipeName);
        string? res = await conn.DbConnection
            .QuerySingleOrDefaultAsync<string>("SELECT json1 FROM oik_itembynumid WHERE id=@Id",
                new { Id = ItemIds.AppSettings });
        // The result is null when there is no row or json1 is NULL; JSON that deserializes to null
        // (such as "null") also falls back to default settings.
        return res == null
            ? new RbsComplexSettings()
            : JsonConvert.DeserializeObject<RbsComplexSettings>(res, ReadSettings) ?? new RbsComplexSettings();
    }

    /// <summary>
    /// Shared by all instances and used only for reading; SetComplexSettings serializes without it.
    /// </summary>
    private static readonly JsonSerializerSettings ReadSettings = new() { Converters = { new ColorReader() } };

    /// <summary>
    /// Reads a colour as stored ("160, 160, 160", a name or #hex). An RGB value that matches a system colour
    /// stays that RGB value, so that it is saved back as it was read (not as "ButtonShadow").
    /// </summary>
    private sealed class ColorReader : JsonConverter<Color>
    {
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer) => throw new NotSupportedException();

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var color = (Color)new ColorConverter().ConvertFromInvariantString((string)reader.Value ?? string.Empty)!;
            // A system colour is replaced by a plain ARGB colour with the same components, so it
            // loses its name.
            return color.IsSystemColor ? Color.FromArgb(color.ToArgb()) : color;
        }
    }

    public async Task SetComplexSettings(string pipeName, RbsComplexSettings newSetting)
    {
        await using RbsSqlConnection conn = new(_oikConn.EncodedCredentials, pipeName);
        // The existence check and the write are separate statements on the same connection.
        bool exist = await Exists(conn, "FROM oik_itembynumid WHERE id=@Id",
            new { Id = ItemIds.AppSettings });
        string json = JsonConvert.SerializeObject(newSetting);
        // The @json::json cast turns the text parameter into a PostgreSQL json value; an insert
        // also sets contenttype to Other and labels the row in txt1.
        string sql = exist
            ? "UPDATE oik_itembynumid SET json1=@json::json WHERE id=@id"
            : "INSERT INTO oik_itembynumid(id,contenttype,json1,txt1) VALUES(@id,@contenttype,@json::json,'app settings')";
        await conn.DbConnection
            .ExecuteAsync(sql, new
            {
                id = ItemIds.AppSettings,
                contenttype = ItemsContentType.Other,
                json
            });
    }

    public async Task<bool> Exists(string pipeName, string fromClause, object? param = null)
    {
        await using RbsSqlConnection conn = new(_oikConn.EncodedCredentials, pipeName);
        return await Exists(conn, fromClause, param);
    }

    private async Task<bool> Exists(RbsSqlConnection conn, string fromClause, object? param = null)
    {
        // fromClause must begin with FROM and bind its parameters from param, e.g. "FROM
        // oik_itembynumid WHERE id=@Id" becomes "SELECT exists(select 1 FROM oik_itembynumid WHERE
        // id=@Id)".
        string sql = "SELECT exists(select 1 " + fromClause + ")";
        return await conn.DbConnection.QuerySingleOrDefaultAsync<bool>(sql, param);
    }

    private enum ItemIds
    {
        /// <summary>
        /// Dapper sends this as its integer value, 100.
        /// </summary>
        AppSettings = 100
    }

    private enum ItemsContentType
    {
        Other
    }
}
