/*
 * Runs the logger program as a separate process against the TM server fixture and the local
 * PostgreSQL database, and checks what it makes of actions a user publishes. A native client
 * connects as that user, subscribes to LogItem and publishes; OnCallback turns each incoming
 * LogItem datagram into a DTO and queues it in _logItems, which the tests drain with timed takes.
 * ReadRow then polls oik_user_actions_log for the entry's id. In finally each test kills a logger
 * still running and disconnects; the first also deletes the rows it caused, and the second
 * restores the SQL password it broke.
 */
using Xunit;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Tm.Native.Utils;
using Npgsql;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The logger as its start line runs it, against the TM server stand-in and the local database: a message
/// published by a user leaves a row in oik_user_actions_log and comes back on LogItem.
/// </summary>
[Collection("TmServer")]
public class LoggerWorkerTests(TmServerFixture server)
{
    /// <summary>
    /// Filled on the native callback's thread and drained by the test thread. TryTake with a
    /// timeout waits for the next entry or gives up.
    /// </summary>
    private readonly BlockingCollection<MqttUserActionLogDto> _logItems = new();

    /// <summary>
    /// Handed to Tms.Connect; it receives each datagram for the user's connection as a native
    /// buffer and its size.
    /// </summary>
    private void OnCallback(int size, nint buf, nint param)
    {
        var span = TmNativeUtil.IntPtrToByteSpan(buf, size);
        // Only datagrams whose first two bytes are this pair go on to ParseMqttDatagram. Shorter
        // or other ones return here, so other traffic on the connection is ignored.
        if (span is not [112, 111, ..]) return;
        var message = Tms.ParseMqttDatagram(span);
        // SubscriptionId names the topic a message came from. Only LogItem messages are queued,
        // with their JSON payload turned into the DTO.
        if ((MqttKnownTopic)message.SubscriptionId == MqttKnownTopic.LogItem)
            _logItems.Add(JsonSerializer.Deserialize<MqttUserActionLogDto>(message.Payload));
    }

    /// <summary>
    /// Port, user and password come from PGPORT, OIK_DB_USER and OIK_DB_PASSWORD, and fall back to
    /// 5432 and oik/oik. The caller disposes the open connection.
    /// </summary>
    private static NpgsqlConnection OpenDb()
    {
        var db = new NpgsqlConnection(
            $"Host=127.0.0.1;Port={Environment.GetEnvironmentVariable("PGPORT") ?? "5432"};Database=oikdb;" +
            $"Username={Environment.GetEnvironmentVariable("OIK_DB_USER") ?? "oik"};" +
            $"Password={Environment.GetEnvironmentVariable("OIK_DB_PASSWORD") ?? "oik"}");
        db.Open();
        return db;
    }

    /// <summary>
    /// Tries up to 50 times, 100 ms apart (about 5 s), because the LogItem can arrive before its
    /// row is readable. It returns column name to value, or null if the row never shows.
    /// </summary>
    private static Dictionary<string, object> ReadRow(Guid id)
    {
        using var db = OpenDb();
        for (var i = 0; i < 50; i++)
        {
            using var cmd = new NpgsqlCommand(
                "SELECT action, category, state, text, user_name, extra_id, extra_int FROM oik_user_actions_log WHERE id = @id", db);
            cmd.Parameters.AddWithValue("id", id);
            using var reader = cmd.ExecuteReader();
            if (reader.Read())
                return Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue);
            reader.Close();
            Thread.Sleep(100);
        }
        return null;
    }

    // the logger's own program, in a process of its own (its stop event is the process's), with
    // the TM arguments of its start line; TMSERVER_PORT points it at the stand-in
    private static Process StartLogger(StringBuilder output)
    {
        // The dotnet host from DOTNET_HOST_PATH, or dotnet on PATH, runs the logger's dll from the
        // test output folder.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Host "." and server "TMS" are also what Tms.Connect uses for the test user, so both
        // sides meet on the same TM server.
        foreach (var arg in new[] { "Belbeno.Oik.Logger.dll", "--host", ".", "--server", "TMS" })
            start.ArgumentList.Add(arg);
        var logger = Process.Start(start)!;
        // These handlers run on background threads, so each append locks the shared builder. Its
        // text becomes the assert message when the logger fails.
        logger.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        logger.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        // Reading must start, or the redirected pipes can fill up and block the logger.
        logger.BeginOutputReadLine();
        logger.BeginErrorReadLine();
        return logger;
    }

    [Fact]
    public void PlacardAndLogin_PublishedByAUser_LeaveRowsAndLogItems()
    {
        // The server fixture's SQL credentials are set to the ones OpenDb uses. The second test
        // puts a wrong password here to make the insert fail.
        server.Server.Store.SqlUser = Environment.GetEnvironmentVariable("OIK_DB_USER") ?? "oik";
        server.Server.Store.SqlPassword = Environment.GetEnvironmentVariable("OIK_DB_PASSWORD") ?? "oik";

        // a user of the client: publishes actions and follows the log
        TmNativeCallback callback = OnCallback;
        Tms.SetUserCredentials("operator", "op");
        var user = Tms.Connect(".", "TMS", "Tests", callback);
        Tms.MqttSubscribe(user, MqttKnownTopic.LogItem);

        var output = new StringBuilder();
        using var logger = StartLogger(output);
        var equipmentIds = new List<Guid>();
        try
        {
            // published until the logger has subscribed
            MqttUserActionLogDto placardItem = null;
            // Each round publishes a placard with a fresh equipment id and waits 500 ms for a
            // LogItem. It stops after 60 rounds (about 30 s), on the first item, or when the
            // logger exits. Every id is kept so cleanup can delete every row these rounds caused.
            for (var i = 0; i < 60 && placardItem == null && !logger.HasExited; i++)
            {
                var equipmentId = Guid.NewGuid();
                equipmentIds.Add(equipmentId);
                Tms.MqttPublish(user, MqttKnownTopic.PlacardAdded, JsonSerializer.Serialize(new MqttPlacardAddedDto
                {
                    TypeId = 2, TypeName = "Заземлено", EquipmentId = equipmentId, EquipmentName = "В-110 Т1", Index = 4,
                }));
                _logItems.TryTake(out placardItem, 500);
            }
            Assert.True(placardItem != null, output.ToString());
            // The logged action is PlacardAdd, a different topic from the PlacardAdded one that
            // was published.
            Assert.Equal((int)MqttKnownTopic.PlacardAdd, placardItem.Action);
            Assert.Equal("Установлен \"Заземлено\" на \"В-110 Т1\", номер - \"4\"", placardItem.Text);
            Assert.Equal("operator", placardItem.Username);

            var placardRow = ReadRow(placardItem.Id);
            Assert.NotNull(placardRow);
            Assert.Equal(300, placardRow["action"]);
            Assert.Equal((int)TmUserActionCategory.Placard, placardRow["category"]);
            Assert.Equal("Установка", placardRow["state"]);
            Assert.Equal(placardItem.Text, placardRow["text"]);
            Assert.Equal("operator", placardRow["user_name"]);
            Assert.Equal(placardItem.ExtraId, placardRow["extra_id"]);
            // An earlier round's LogItem can be the one taken, so the equipment id is checked
            // against all published ids rather than the last one.
            Assert.Contains((Guid)placardRow["extra_id"], equipmentIds);
            // extra_int carries the published TypeId, 2 here.
            Assert.Equal(2, placardRow["extra_int"]);

            // a topic the logger follows without a handler leaves nothing
            Tms.MqttPublish(user, MqttKnownTopic.SharedBlock, "{}");
            // Sent right after SharedBlock, so any entry from SharedBlock would be taken first and
            // fail the text check below.
            Tms.MqttPublish(user, MqttKnownTopic.AuthenticateSuccess, "dispatcher7");
            Assert.True(_logItems.TryTake(out var loginItem, 5000));
            Assert.Equal("Пользователь вошёл в систему", loginItem.Text);
            var loginRow = ReadRow(loginItem.Id);
            Assert.NotNull(loginRow);
            Assert.Equal((int)MqttKnownTopic.AuthenticateSuccess, loginRow["action"]);
            Assert.Equal((int)TmUserActionCategory.Audit, loginRow["category"]);
            Assert.Equal("Вход", loginRow["state"]);
            // user_name comes from the payload ("dispatcher7"), not from the publishing
            // connection's user.
            Assert.Equal("dispatcher7", loginRow["user_name"]);

            // the server's stop request ends the host
            server.Server.StopTask("Logger");
            // Allows up to 15 s for the exit after the stop request, and requires exit code 0.
            Assert.True(logger.WaitForExit(15000), output.ToString());
            Assert.Equal(0, logger.ExitCode);
        }
        finally
        {
            // After a failed assert the logger is still running, so it is killed and no process
            // outlives the test.
            if (!logger.HasExited)
                logger.Kill();
            Tms.Disconnect(user);
            // Placard rows go by their equipment ids and the login row by its user name, so
            // repeated runs start clean.
            using var db = OpenDb();
            using var cmd = new NpgsqlCommand(
                "DELETE FROM oik_user_actions_log WHERE extra_id = ANY(@ids) OR user_name = 'dispatcher7'", db);
            cmd.Parameters.AddWithValue("ids", equipmentIds.ToArray());
            cmd.ExecuteNonQuery();
        }
    }

    [Fact]
    public void Insert_RefusedByTheDatabase_IsPrintedAsAnError()
    {
        // The fixture is shared by the collection, so finally puts the right password back.
        server.Server.Store.SqlPassword = "not-the-password";
        TmNativeCallback callback = OnCallback;
        Tms.SetUserCredentials("operator", "op");
        var user = Tms.Connect(".", "TMS", "Tests", callback);
        Tms.MqttSubscribe(user, MqttKnownTopic.LogItem);
        var output = new StringBuilder();
        using var logger = StartLogger(output);
        try
        {
            // published until the logger has subscribed; the entry is republished before the insert
            for (var i = 0; i < 60 && !_logItems.TryTake(out _, 500) && !logger.HasExited; i++)
                Tms.MqttPublish(user, MqttKnownTopic.AuthenticateSuccess, "dispatcher8");
            // Waits up to about 5 s for "[ERR]" in the captured output, reading it under the lock
            // the output handlers use.
            for (var i = 0; i < 50; i++)
            {
                lock (output) if (output.ToString().Contains("[ERR]")) break;
                Thread.Sleep(100);
            }
            // The refused insert must show up in the logger's output at error level, with this
            // message text.
            lock (output) Assert.Contains("[ERR] Ошибка при записи пользовательского действия", output.ToString());
        }
        finally
        {
            if (!logger.HasExited)
                logger.Kill();
            Tms.Disconnect(user);
            // Restores the value the first test and OpenDb use.
            server.Server.Store.SqlPassword = Environment.GetEnvironmentVariable("OIK_DB_PASSWORD") ?? "oik";
        }
    }
}
