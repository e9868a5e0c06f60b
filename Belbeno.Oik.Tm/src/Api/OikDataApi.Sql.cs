/*
 * Reads the event log, the user action log and the alerts from a PostgreSQL database through
 * Npgsql. WithSql opens a separate connection for each query, Read collects all of its rows, and
 * Get turns SQL NULL into the type's default. GetEventsArchive can go to the server instead, and
 * GetAlertsWithAnalogMicroSeries adds the server's analog history to the database's alerts.
 * RemoveAlert deletes a finished alert and raises the alerts-changed event.
 */
using System.Data.Common;
using Belbeno.Oik.Tm.Interfaces;
using Npgsql;

namespace Belbeno.Oik.Tm.Api;

/// <summary>
/// What the database holds: the archives of events and user actions, and the alerts.
/// </summary>
public partial class OikDataApi
{
    /// <summary>
    /// Throws when no connection factory is set. Each call creates, opens and disposes its own
    /// connection, and the query is awaited inside the using block so the connection stays open for
    /// it.
    /// </summary>
    private async Task<T> WithSql<T>(Func<NpgsqlConnection, Task<T>> query)
    {
        if (_createSqlConnection == null)
            throw new InvalidOperationException("Нет соединения с базой данных");
        using var sql = _createSqlConnection();
        await sql.OpenAsync().ConfigureAwait(false);
        return await query(sql.DbConnection).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads every row into a list, so the reader can be disposed before the caller uses the
    /// results.
    /// </summary>
    private static async Task<List<T>> Read<T>(NpgsqlCommand command, Func<DbDataReader, T> map)
    {
        var list = new List<T>();
        await using var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
        while (await reader.ReadAsync().ConfigureAwait(false)) list.Add(map(reader));
        return list;
    }

    /// <summary>
    /// SQL NULL gives default(T): null for references and nullables, but 0 or false for value
    /// types. So Get&lt;int&gt; on NULL is 0 and Get&lt;Guid&gt; on NULL is Guid.Empty.
    /// </summary>
    private static T Get<T>(DbDataReader reader, string column)
    {
        var i = reader.GetOrdinal(column);
        return reader.IsDBNull(i) ? default : reader.GetFieldValue<T>(i);
    }

    /// <summary>
    /// The events of the filter: from the database's event log, or from the server's when the caller
    /// prefers the server (PreferApi.Yes and its aliases) or no database connection is set.
    /// </summary>
    public async Task<IReadOnlyCollection<TmEvent>> GetEventsArchive(TmEventFilter filter, PreferApi prefer = PreferApi.Auto)
    {
        // Any other prefer value, Auto included, reads the database when a connection factory is
        // set.
        if (prefer == PreferApi.Yes || _createSqlConnection == null)
            return await _tmsApi.GetEventsArchive(filter);

        var events = await WithSql(async db =>
        {
            // A NULL bound turns its condition off, and the cast gives the parameter a type for
            // the IS NULL test. Through the LEFT JOIN, an event without notes comes back with null
            // note fields, while an event with several notes comes back once per note.
            await using var command = new NpgsqlCommand(
                """
                SELECT e.elix, e.update_time, e.rec_type, e.rec_type_name, e.rec_state, e.rec_state_text, e.rec_text,
                       e.user_name, e.name, e.tma_str, e.class_id, n.note_comment, n.note_time, n.note_tag_id
                FROM oik_event_log_elix e
                LEFT JOIN oik_event_log_notes n ON n.elix = e.elix
                WHERE (@start::timestamp IS NULL OR e.update_time >= @start)
                  AND (@end::timestamp IS NULL OR e.update_time <= @end)
                ORDER BY e.update_time, e.elix
                """, db);
            // A null filter time becomes DBNull, leaving that side of the span open.
            command.Parameters.AddWithValue("start", (object)filter.StartTime ?? DBNull.Value);
            command.Parameters.AddWithValue("end", (object)filter.EndTime ?? DBNull.Value);
            // The text falls back to the name column and then to an empty string.
            return await Read(command, r => new TmEvent
            {
                Elix = TmEventElix.CreateFromByteArray(Get<byte[]>(r, "elix")),
                Time = Get<DateTime?>(r, "update_time"),
                Type = (TmEventTypes)Get<int>(r, "rec_type"),
                TypeString = Get<string>(r, "rec_type_name") ?? string.Empty,
                Importance = Get<int>(r, "rec_state"),
                StateString = Get<string>(r, "rec_state_text") ?? string.Empty,
                Text = Get<string>(r, "rec_text") ?? Get<string>(r, "name") ?? string.Empty,
                Username = Get<string>(r, "user_name") ?? string.Empty,
                TmAddrString = Get<string>(r, "tma_str") ?? string.Empty,
                TmClassId = Get<int>(r, "class_id"),
                NoteComment = Get<string>(r, "note_comment"),
                NoteTime = Get<DateTime?>(r, "note_time"),
                NoteTagId = Get<Guid?>(r, "note_tag_id"),
            });
        });
        foreach (var ev in events)
        {
            // For each event whose TmAddr is not null, its type and ToTma form are copied into the
            // event's own fields before filtering.
            if (ev.TmAddr is { } addr)
            {
                ev.TmAddrType = addr.Type;
                ev.TmAddrTma = addr.ToTma();
            }
        }
        // The SQL applies only the time bounds; IsConform applies the rest of the filter in
        // memory. An OutputLimit of 0 or below means no limit, and the limit keeps the earliest
        // matches in time order.
        var result = events.Where(filter.IsConform);
        return (filter.OutputLimit > 0 ? result.Take(filter.OutputLimit) : result).ToList();
    }

    /// <summary>
    /// The user actions of the filter from the database's log, with their notes.
    /// </summary>
    public async Task<IReadOnlyCollection<TmUserAction>> GetUserActionsArchive(TmEventFilter filter, PreferApi prefer = PreferApi.Auto)
    {
        // Unlike events, user actions are read only from the database, whatever prefer says.
        var actions = await WithSql(async db =>
        {
            await using var command = new NpgsqlCommand(
                """
                SELECT a.id, a.time, a.action, a.category, a.state, a.importance, a.text, a.user_name, a.tma, a.extra_id,
                       a.extra_int, a.extra_text, a.ack_user, a.ack_time, n.note_comment, n.note_time, n.note_tag_id
                FROM oik_user_actions_log a
                LEFT JOIN oik_user_actions_log_notes n ON n.id = a.id
                WHERE (@start::timestamp IS NULL OR a.time >= @start)
                  AND (@end::timestamp IS NULL OR a.time <= @end)
                ORDER BY a.time
                """, db);
            command.Parameters.AddWithValue("start", (object)filter.StartTime ?? DBNull.Value);
            command.Parameters.AddWithValue("end", (object)filter.EndTime ?? DBNull.Value);
            return await Read(command, r => new TmUserAction
            {
                Id = Get<Guid>(r, "id"),
                Time = Get<DateTime?>(r, "time"),
                Action = (MqttKnownTopic)Get<int>(r, "action"),
                Category = (TmUserActionCategory)Get<int>(r, "category"),
                StateString = Get<string>(r, "state"),
                Importance = Get<int>(r, "importance"),
                Text = Get<string>(r, "text"),
                Username = Get<string>(r, "user_name"),
                Tma = Get<long?>(r, "tma"),
                ExtraId = Get<Guid?>(r, "extra_id"),
                ExtraInt = Get<int?>(r, "extra_int"),
                ExtraText = Get<string>(r, "extra_text"),
                AckUser = Get<string>(r, "ack_user"),
                AckTime = Get<DateTime?>(r, "ack_time"),
                NoteComment = Get<string>(r, "note_comment"),
                NoteTime = Get<DateTime?>(r, "note_time"),
                NoteTagId = Get<Guid?>(r, "note_tag_id"),
            });
        });
        // Actions are numbered from 1 in time order before filtering, so the numbers that survive
        // the filter can have gaps.
        var num = 0;
        foreach (var action in actions) action.Num = ++num;
        var result = actions.Where(filter.IsConform);
        return (filter.OutputLimit > 0 ? result.Take(filter.OutputLimit) : result).ToList();
    }

    public async Task<IReadOnlyCollection<TmAlert>> GetAlerts(PreferApi prefer = PreferApi.Auto)
        => await WithSql(async db =>
        {
            await using var command = new NpgsqlCommand(
                """
                SELECT alert_id, importance, active, unack, on_time, off_time, type_name, name, tm_type, tma, class_id,
                       value_text, cur_time, cur_value
                FROM oik_alerts
                ORDER BY on_time
                """, db);
            // Rows go through TmAlertDto and TmAlert.CreateFromDto, ordered by on_time. A NULL tma
            // becomes 0.
            return await Read(command, r => TmAlert.CreateFromDto(new TmAlertDto
            {
                alert_id = Get<byte[]>(r, "alert_id"),
                importance = Get<short>(r, "importance"),
                active = Get<bool>(r, "active"),
                unack = Get<bool>(r, "unack"),
                on_time = Get<DateTime?>(r, "on_time"),
                off_time = Get<DateTime?>(r, "off_time"),
                type_name = Get<string>(r, "type_name"),
                name = Get<string>(r, "name"),
                tm_type = Get<short>(r, "tm_type"),
                tma = Get<int>(r, "tma"),
                class_id = Get<int?>(r, "class_id"),
                value_text = Get<string>(r, "value_text"),
                cur_time = Get<DateTime?>(r, "cur_time"),
                cur_value = Get<double?>(r, "cur_value"),
            }));
        });

    /// <summary>
    /// The alerts; those of analogs with the analog's last hour and its tech parameters.
    /// </summary>
    public async Task<IReadOnlyCollection<TmAlert>> GetAlertsWithAnalogMicroSeries(PreferApi prefer = PreferApi.Auto)
    {
        var alerts = await GetAlerts(prefer);
        var analogAlerts = alerts.Where(a => a.HasTmAnalog).ToList();
        // Without analog alerts, the list is returned without any server call.
        if (analogAlerts.Count == 0) return alerts;
        var analogs = analogAlerts.Select(a => new TmAnalog(a.TmAddr)).ToList();
        // series[i], analogs[i] and analogAlerts[i] stay aligned, because GetAnalogsMicroSeries
        // keeps input order. The alert objects inside the returned list are the ones modified.
        await UpdatePropertiesAndClassData(analogs);
        var series = await GetAnalogsMicroSeries(analogs, prefer);
        for (var i = 0; i < analogAlerts.Count; i++)
        {
            analogAlerts[i].MicroSeries = series[i].ToList();
            analogAlerts[i].AnalogTechParameters = analogs[i].TechParameters;
        }
        return alerts;
    }

    public Task<bool> RemoveAlert(TmAlert alert, PreferApi prefer = PreferApi.Auto) => RemoveAlert(alert.Id, prefer);

    /// <summary>
    /// Drops an alert that is off and acknowledged; false when there is no such alert.
    /// </summary>
    public async Task<bool> RemoveAlert(byte[] alertId, PreferApi prefer = PreferApi.Auto)
    {
        var importance = await WithSql(async db =>
        {
            // Only an alert that is neither active nor unacknowledged is deleted. RETURNING hands
            // back its importance.
            await using var command = new NpgsqlCommand(
                "DELETE FROM oik_alerts WHERE alert_id = @id AND NOT active AND NOT unack RETURNING importance", db);
            command.Parameters.AddWithValue("id", alertId);
            return await command.ExecuteScalarAsync().ConfigureAwait(false);
        });
        // With no row deleted, the scalar is null, so the result is false and no event is raised.
        if (importance is not short removed) return false;
        // Listeners are told about the removal, with the importance turned into its flag form.
        _tmAlertsChanged(this, new TmAlertEventArgs(TmAlertEventReason.Remove, TmEvent.ImportanceToFlag(removed)));
        return true;
    }
}
