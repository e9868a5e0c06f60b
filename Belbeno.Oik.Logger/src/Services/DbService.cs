/*
 * Writes user action records to the oikdb PostgreSQL database and marks records as acknowledged.
 * Each call opens a new connection from the current Config, so credentials updated after
 * construction are picked up. Failures are printed and never thrown.
 */
using Dapper;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Helpers;
using Npgsql;

namespace Belbeno.Oik.Logger.Services;

public class DbService
{
    private readonly Config _config;

    public DbService(Config config)
    {
        _config = config;
        
        // Both settings are process-wide. The Npgsql switch keeps the legacy DateTime-to-timestamp
        // handling. The Dapper flag affects every mapping in the process.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        DefaultTypeMap.MatchNamesWithUnderscores = true;
    }

    /// <summary>
    /// The connection string is rebuilt on each call. The Password key is omitted when the password
    /// is empty. Timeout is in seconds.
    /// </summary>
    public NpgsqlConnection CreateConnection() => string.IsNullOrEmpty(_config.SqlPassword) ?
        new NpgsqlConnection($"Host={_config.SqlHost};Port={_config.SqlPort};Database=oikdb;Timeout=10;Username={_config.SqlUsername};SslMode=Disable;GssEncryptionMode=Disable") :
        new NpgsqlConnection($"Host={_config.SqlHost};Port={_config.SqlPort};Database=oikdb;Timeout=10;Username={_config.SqlUsername};Password={_config.SqlPassword};SslMode=Disable;GssEncryptionMode=Disable");
    
    /// <summary>
    /// Errors are printed as errors and not rethrown: the caller (the worker's async void flush) has no
    /// handler, so a rethrown failure would end the process.
    /// </summary>
    public async Task AddLogItem(TmUserActionDto item)
    {
        try
        {
            await using var db = CreateConnection();
            await db.OpenAsync();
            const string sql = @"INSERT INTO oik_user_actions_log
                        (id, time, action, category, state, importance, text, user_name, tma, extra_id, extra_int, extra_text)
                        VALUES
                        (@Id, @Time, @Action, @Category, @State, @Importance, @Text, @UserName, @Tma, @ExtraId, @ExtraInt, @ExtraText)";
            // Dapper takes each @-parameter from the same-named property of item, so renaming a
            // DTO property or column name must keep the two in step.
            await db.ExecuteAsync(sql, item);
        }
        catch (Exception e)
        {
            Tms.PrintError("Ошибка при записи пользовательского действия: " + e.Message);
        }
    }

    public async Task AckItem(Guid id, string username)
    {
        try
        {
            await using var db = CreateConnection();
            await db.OpenAsync();
            const string sql = @"UPDATE oik_user_actions_log
                        SET ack_user = @Username, ack_time = oik_systemtime()
                        WHERE id = @Id";
            await db.ExecuteAsync(sql, new { Id = id, Username = username });
        }
        catch (Exception e)
        {
            Tms.PrintError("Ошибка при квитировании пользовательского действия: " + e.Message);
        }
    }
}
