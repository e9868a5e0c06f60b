/*
 * Tests the data API's reads from PostgreSQL. Rows are inserted straight into the event log, note,
 * user action and alert tables with Npgsql, then read back through OikDataApi and checked for
 * filtering, times, joined notes, parsed addresses and alert removal. Test rows are dated decades
 * back and read through windows of a few seconds, so rows of other tests and live events stay
 * outside the filter.
 */
using Xunit;
using Belbeno.Oik.Tm.Api;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Native.Interfaces;
using Npgsql;

namespace Belbeno.Oik.Tests;

/// <summary>
/// What the data API reads from the database (db/setup.sh): the events archive, user actions, alerts.
/// </summary>
[Collection("TmServer")]
public class TmDataApiSqlTests(TmServerFixture server)
{
    private static async Task Execute(string sql, params (string Name, object Value)[] parameters)
    {
        // Opens a new connection from OikSqlApi for each statement and binds the named parameters;
        // the connection is disposed after the command.
        using var connection = new OikSqlApi().CreateConnection();
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection.DbConnection);
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Now to the microsecond, as the database keeps times.
    /// </summary>
    private static DateTime Now()
    {
        var now = DateTime.Now;
        // A tick is 100 ns, so dropping the remainder modulo 10 keeps whole microseconds: ticks
        // ending in 1237 become 1230. Without it, the time read back would differ from the one
        // written.
        return now.AddTicks(-(now.Ticks % 10));
    }

    [Fact]
    public async Task EventsArchive_IsReadFromTheDatabase_ByTimeAndFilter()
    {
        var api = TmDataApiValuesTests.Api("operator", "op");
        var time = Now().AddYears(-30);
        // Random event ids, so repeated runs do not write the same row.
        var elix = new TmEventElix((ulong)Random.Shared.NextInt64(), 1).ToByteArray();
        var other = new TmEventElix((ulong)Random.Shared.NextInt64(), 2).ToByteArray();
        const string insert = "INSERT INTO oik_event_log_elix (elix, update_time, rec_type, rec_type_name, rec_state, rec_state_text, rec_text, user_name, tma_str) " +
                              "VALUES (@elix, @time, @type, 'Изменение ТС', @imp, 'ВКЛ', 'Выключатель В-1', 'operator', 'TC1:2:3')";
        // Same type, importance 2 and 0, one second apart; the note below is joined to the first
        // by its id.
        await Execute(insert, ("elix", elix), ("time", time), ("type", (int)TmEventTypes.StatusChange), ("imp", 2));
        await Execute(insert, ("elix", other), ("time", time.AddSeconds(1)), ("type", (int)TmEventTypes.StatusChange), ("imp", 0));
        await Execute("INSERT INTO oik_event_log_notes (elix, note_comment) VALUES (@elix, 'проверено')", ("elix", elix));

        // Filtering by type and Imp2 must leave only the first row, with the note, time and
        // address from its columns; without type and importance both rows come back.
        var filter = new TmEventFilter(time.AddSeconds(-1), time.AddSeconds(2), TmEventTypes.StatusChange, TmEventImportances.Imp2);
        var ev = Assert.Single(await api.GetEventsArchive(filter, PreferApi.No));

        Assert.Equal(elix, ev.Elix.ToByteArray());
        Assert.Equal(time, ev.Time);
        Assert.Equal("проверено", ev.NoteComment);
        // The tma_str text must become a status address.
        Assert.Equal(new TmAddr(TmType.Status, 1, 2, 3), ev.TmAddr);
        Assert.Equal(2, (await api.GetEventsArchive(new TmEventFilter(time.AddSeconds(-1), time.AddSeconds(2)))).Count);
    }

    [Fact]
    public async Task UserActionsArchive_KeepsTheFilterCategories()
    {
        var api = TmDataApiValuesTests.Api("operator", "op");
        // 31 years back keeps these rows apart from the events test's.
        var time = Now().AddYears(-31);
        const string insert = "INSERT INTO oik_user_actions_log (id, time, action, category, text, user_name) VALUES (@id, @time, @action, @category, @text, 'operator')";
        // Two actions at the same time that differ only in category and text; the Placards filter
        // must keep the first.
        await Execute(insert, ("id", Guid.NewGuid()), ("time", time), ("action", (int)MqttKnownTopic.PlacardAdded), ("category", (int)TmUserActionCategory.Placards), ("text", "плакат"));
        await Execute(insert, ("id", Guid.NewGuid()), ("time", time), ("action", (int)MqttKnownTopic.PlacardAdded), ("category", (int)TmUserActionCategory.Settings), ("text", "настройка"));

        var filter = new TmEventFilter(time.AddSeconds(-1), time.AddSeconds(1)) { Categories = [TmUserActionCategory.Placards] };
        var action = Assert.Single(await api.GetUserActionsArchive(filter));
        Assert.Equal("плакат", action.Text);
        Assert.Equal(MqttKnownTopic.PlacardAdded, action.Action);
    }

    [Fact]
    public async Task Alert_IsRemovedOnlyWhenOffAndAcked()
    {
        var api = TmDataApiValuesTests.Api("operator", "op");
        var changes = new List<TmAlertEventArgs>();
        api.TmAlertsChanged += (_, e) => changes.Add(e);
        var active = Guid.NewGuid().ToByteArray();
        var done = Guid.NewGuid().ToByteArray();
        const string insert = "INSERT INTO oik_alerts (alert_id, importance, active, unack, on_time, name, tm_type, tma) VALUES (@id, 1, @active, false, @time, 'Ia', @type, @tma)";
        // The native Analog type cast unchecked to short for the tm_type column.
        var type = unchecked((short)TmNativeDefs.TmDataTypes.Analog);
        // Two alerts on analog 1:2:4, both acknowledged: one active, one not.
        await Execute(insert, ("id", active), ("active", true), ("time", DateTime.Now), ("type", type), ("tma", new TmAddr(1, 2, 4).ToTma()));
        await Execute(insert, ("id", done), ("active", false), ("time", DateTime.Now), ("type", type), ("tma", new TmAddr(1, 2, 4).ToTma()));

        var alerts = await api.GetAlerts();
        // The inactive, acknowledged alert is the one that can be removed.
        var alert = alerts.Single(a => a.Id.SequenceEqual(done));
        Assert.True(alert.CanRemove);
        Assert.Equal(new TmAddr(TmType.Analog, 1, 2, 4), alert.TmAddr);
        // The active one is refused and raises no change.
        Assert.False(await api.RemoveAlert(active));
        Assert.Empty(changes);
        Assert.True(await api.RemoveAlert(alert));
        // Removing raises exactly one Remove change carrying the alert's importance 1.
        var change = Assert.Single(changes);
        Assert.Equal(TmAlertEventReason.Remove, change.Reason);
        Assert.Equal(TmEventImportances.Imp1, change.Importance);
        Assert.DoesNotContain(await api.GetAlerts(), a => a.Id.SequenceEqual(done));
        // The active row is deleted directly, since the API refused to remove it.
        await Execute("DELETE FROM oik_alerts WHERE alert_id = @id", ("id", active));
    }
}
