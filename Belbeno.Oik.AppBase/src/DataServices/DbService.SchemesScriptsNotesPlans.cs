/*
 * Runs single PostgreSQL statements through Dapper for scheme documents, scheme parameter
 * customizations, report rows, switch-form logs, calculation scripts, event and user-action notes,
 * forecast charts and map settings. Each method that touches the database opens its own connection
 * from _infr, runs one statement with an anonymous or DTO parameter object, and disposes the
 * connection on return, so no connection is shared between calls. Most write methods and a few
 * reads call ValidateAndThrow with the kind of statement first, before any connection exists.
 * Switch-form logging expects StartSwitchFormLog, then any number of AddStepToSwitchFormLog calls
 * with the same id, then FinishSwitchFormLog. Several members only delegate: a typed overload, the
 * enable and disable toggles, and blocking wrappers around the chart methods.
 */
using System.Data;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using Dapper;
using Npgsql;
using NpgsqlTypes;

namespace AppBaseNs.DataServices;

public partial class DbService
{
    #region СХЕМКИ

    /// <summary>
    /// Returns the document name of the scheme with this numeric scheme id. The LEFT JOIN keeps the
    /// scheme row even when oik_doc has no row with the same id, so the result is null both for an
    /// unknown scheme number and for a scheme whose document row is missing.
    /// </summary>
    public async Task<string> GetSchemeName(int schemeId)
    {
        // The using declaration disposes the connection when the method returns, so nothing opened
        // here outlives the call.
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                               SELECT doc.name 
                               FROM oik_doc_scheme AS scheme
                                 LEFT JOIN oik_doc AS doc ON doc.id = scheme.id
                               WHERE scheme.scheme_id = @SchemeId
                               """;

        return await sql.DbConnection.QueryFirstOrDefaultAsync<string>(sqlExpr, new { SchemeId = schemeId });
    }

    /// <summary>
    /// Gives the highest scheme number in use, or 0 when oik_doc_scheme is empty.
    /// </summary>
    internal async Task<int> GetLastSchemeId()
    {
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        // MAX over an empty table yields one row holding NULL; reading it as int? keeps that NULL
        // and GetValueOrDefault turns it into 0. With scheme ids 3, 9 and 12 stored the result is
        // 12.
        return (await sql.DbConnection.QueryFirstOrDefaultAsync<int?>("SELECT MAX(scheme_id) FROM oik_doc_scheme"))
            .GetValueOrDefault();
    }

    /// <summary>
    /// Delegates to the Guid overload, so a DocumentDto and its Id give the same answer.
    /// </summary>
    internal async Task<int> GetSchemeId(DocumentDto scheme) => await GetSchemeId(scheme.Id);

    internal async Task<int> GetSchemeId(Guid docId)
    {
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = "SELECT scheme_id FROM oik_doc_scheme WHERE id = @Id";
        // When no scheme row has this document id, QueryFirstOrDefaultAsync<int> yields
        // default(int), so 0 stands for "no scheme", the same value GetLastSchemeId gives for an
        // empty table.
        return await sql.DbConnection.QueryFirstOrDefaultAsync<int>(sqlExpr, new { Id = docId });
    }

    #endregion

    #region НАСТРОЙКИ ПАРАМЕТРОВ СХЕМ
    
    /// <summary>
    /// Loads every customization row ordered by id and copies it into a list, so the caller gets a
    /// fully built collection after the connection is closed.
    /// </summary>
    public async Task<IReadOnlyCollection<SchemeCustomizationDto>> GetSchemeCustomizations()
    {
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                               SELECT id, customization_id, value, voltage_level, color
                                            FROM oik_sch_customizations
                                            ORDER BY id
                               """;

        var customization = await sql.DbConnection.QueryAsync<SchemeCustomizationDto>(sqlExpr);
        return customization.ToList();
    }

    public async Task<int> GetNextSchemeCustomizationId()
    {
        // Called before the connection is created, so an exception it throws leaves no connection
        // opened.
        ValidateAndThrow(DbValidationAction.Select);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        // coalesce turns the NULL that max gives on an empty table into 0, so the first id is 1;
        // with ids 1, 2 and 7 present the result is 8, and gaps below the maximum are not reused.
        // QuerySingleAsync fits because an aggregate without GROUP BY returns exactly one row.
        const string sqlExpr = "SELECT coalesce(max(id), 0) + 1 FROM oik_sch_customizations";
        return await sql.DbConnection.QuerySingleAsync<int>(sqlExpr);
    }

    /// <summary>
    /// Tells whether some other row already holds the same customization; a null argument returns
    /// false without running a query.
    /// </summary>
    public async Task<bool> IsSchemeCustomizationTaken(SchemeCustomizationDto customization)
    {
        if (customization == null)
        {
            return false;
        }

        ValidateAndThrow(DbValidationAction.Select);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        // Two rows clash when they share customization_id and, ignoring case, voltage level, and
        // also share the value unless the id is the any-customization kind, where kind and level
        // alone clash. id <> @Id leaves out the row being edited, so re-saving an unchanged row
        // does not find itself. Example: stored (id 4, kind 2, value "A", level NULL) against
        // incoming (id 9, kind 2, value "a", level null): both levels become '' and both values
        // lower to "a", so the answer is true.
        const string sqlExpr = """
                               SELECT exists(
                                              SELECT 1
                                              FROM oik_sch_customizations
                                              WHERE customization_id = @CustomizationId
                                                AND lower(coalesce(voltage_level, '')) = lower(@VoltageLevel)
                                                AND (@CustomizationId = @AnyCustomizationId OR lower(value) = lower(@Value))
                                                AND id <> @Id
                                            )
                               """;

        // Null Value and VoltageLevel are sent as empty strings, the same substitution Create and
        // Update make, so an incoming null level compares equal to a stored '' or NULL level.
        var param = new
        {
            CustomizationId     = customization.CustomizationId,
            AnyCustomizationId  = (int)SchemeCustomizationId.AnyCustomization,
            Value               = customization.Value ?? string.Empty,
            VoltageLevel        = customization.VoltageLevel ?? string.Empty,
            customization.Id
        };

        // EXISTS always yields one boolean row, which is what QuerySingleAsync requires.
        return await sql.DbConnection.QuerySingleAsync<bool>(sqlExpr, param);
    }

    /// <summary>
    /// Inserts a row whose id comes from the DTO, not from the database; a null argument returns
    /// without a query.
    /// </summary>
    public async Task CreateSchemeCustomization(SchemeCustomizationDto customization)
    {
        if (customization == null)
        {
            return;
        }

        ValidateAndThrow(DbValidationAction.Insert);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                               INSERT INTO oik_sch_customizations
                                            (id, customization_id, value, voltage_level, color)
                                            VALUES
                                            (@Id, @CustomizationId, @Value, @VoltageLevel, @Color)
                               """;

        // Empty strings replace null value and voltage level, so rows written here hold '' in
        // those columns and lower(value) in the duplicate check can match them.
        var param = new
        {
            customization.Id,
            customization.CustomizationId,
            Value        = customization.Value ?? string.Empty,
            VoltageLevel = customization.VoltageLevel ?? string.Empty,
            customization.Color
        };
        await sql.DbConnection.ExecuteAsync(sqlExpr, param);
    }

    /// <summary>
    /// Overwrites all four data columns of the row with the DTO's Id; a null argument returns
    /// without a query, and an Id with no row updates nothing and raises no error.
    /// </summary>
    public async Task UpdateSchemeCustomization(SchemeCustomizationDto customization)
    {
        if (customization == null)
        {
            return;
        }

        ValidateAndThrow(DbValidationAction.Update);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                               UPDATE oik_sch_customizations
                                            SET customization_id = @CustomizationId,
                                                value            = @Value,
                                                voltage_level    = @VoltageLevel,
                                                color            = @Color
                                            WHERE id = @Id
                               """;

        var param = new
        {
            customization.Id,
            customization.CustomizationId,
            Value        = customization.Value ?? string.Empty,
            VoltageLevel = customization.VoltageLevel ?? string.Empty,
            customization.Color
        };
        await sql.DbConnection.ExecuteAsync(sqlExpr, param);
    }

    /// <summary>
    /// Removes one customization by id; an unknown id deletes nothing.
    /// </summary>
    public async Task DeleteSchemeCustomization(int id)
    {
        ValidateAndThrow(DbValidationAction.Delete);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();
        
        const string sqlExpr = "DELETE FROM oik_sch_customizations WHERE id = @Id";
        await sql.DbConnection.ExecuteAsync(sqlExpr, new { Id = id});
    }
    
    #endregion
    /// <summary>
    /// True when any CIM substation row refers to this scheme number; the EXISTS wrapper returns
    /// one row, so the default branch of QueryFirstOrDefaultAsync is not reached.
    /// </summary>
    public async Task<bool> IsSchemeInCimModel(int schemeId)
    {
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = "SELECT EXISTS(SELECT 1 FROM oik_cim_substation WHERE scheme_id = @SchemeId)";
        return await sql.DbConnection.QueryFirstOrDefaultAsync<bool>(sqlExpr, new { SchemeId = schemeId});
    }

    /// <summary>
    /// Reads the report number of a report document; 0 when the document has no oik_doc_report row.
    /// </summary>
    internal async Task<int> GetReportId(DocumentDto report)
    {
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = "SELECT report_id FROM oik_doc_report WHERE id = @Id";
        return await sql.DbConnection.QueryFirstOrDefaultAsync<int>(sqlExpr, new { Id = report.Id });
    }

    /// <summary>
    /// Resets report_id to 0 rather than NULL, so afterwards GetReportId returns the same 0 it
    /// gives for a document without a report row.
    /// </summary>
    internal async Task ClearReportId(DocumentDto report)
    {
        ValidateAndThrow(DbValidationAction.Update);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        await sql.DbConnection.ExecuteAsync("UPDATE oik_doc_report SET report_id = 0 WHERE id = @Id",
            new { Id = report.Id });
    }

    internal async Task SetReportSpecialty(DocumentDto report, ReportSpecialty specialty)
    {
        ValidateAndThrow(DbValidationAction.Update);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        // Dapper sends the ReportSpecialty enum as its underlying integer, so the column stores
        // the number, not the name.
        await sql.DbConnection.ExecuteAsync("UPDATE oik_doc_report SET specialty = @Specialty WHERE id = @Id",
            new { Id = report.Id, Specialty = specialty });
    }

    /// <summary>
    /// Opens a switch-form log header under dto.Id, which later step and finish calls must pass as
    /// their form id. start_time comes from the database function oik_systemtime() rather than the
    /// client clock, and end_time is not written here.
    /// </summary>
    public async Task StartSwitchFormLog(SwitchFormLogDto dto)
    {
        ValidateAndThrow(DbValidationAction.Insert);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                               INSERT INTO oik_switch_form_log
                                              (id, doc_id, doc_name, start_time, operator, inspector)
                                              VALUES
                                              (@Id, @DocId, @DocName, oik_systemtime(), @Operator, @Inspector)
                               """;

        await sql.DbConnection.ExecuteAsync(sqlExpr,
            new { dto.Id, dto.DocId, dto.DocName, dto.Operator, dto.Inspector });
    }

    /// <summary>
    /// Appends one step row linked to the header by form_id and stamped by oik_systemtime() when
    /// the insert runs.
    /// </summary>
    public async Task AddStepToSwitchFormLog(Guid formId, string message, string actionMessage)
    {
        ValidateAndThrow(DbValidationAction.Insert);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                               INSERT INTO oik_switch_form_log_steps
                                            (form_id, time, message, action_message)
                                            VALUES
                                            (@FormId, oik_systemtime(), @Message, @ActionMessage)
                               """;

        await sql.DbConnection.ExecuteAsync(sqlExpr, new { FormId = formId, Message = message, ActionMessage = actionMessage });
    }

    /// <summary>
    /// Stamps end_time on the header; a formId with no header row updates nothing.
    /// </summary>
    public async Task FinishSwitchFormLog(Guid formId)
    {
        ValidateAndThrow(DbValidationAction.Update);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                               UPDATE oik_switch_form_log
                                            SET end_time = oik_systemtime()
                                            WHERE id = @Id
                               """;

        await sql.DbConnection.ExecuteAsync(sqlExpr, new { Id = formId });
    }

    public async Task<IReadOnlyCollection<SwitchFormLogDto>> GetSwitchFormLogs(Guid docId)
    {
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        // Only header columns are read: doc_id and doc_name are not selected, so those DTO
        // properties keep their defaults, and steps are not loaded. With no ORDER BY, row order is
        // left to the database.
        const string sqlExpr = """
                               SELECT id, start_time, end_time, operator, inspector
                                            FROM oik_switch_form_log
                                            WHERE doc_id = @DocId
                               """;

        var res = await sql.DbConnection.QueryAsync<SwitchFormLogDto>(sqlExpr , new { DocId = docId });
        return res.ToList();
    }
    
    #region РАСЧЕТНЫЙ РЕЖИМ БЛОКИРОВОК
    
    // ОТВЕЧАЕТ ЗА: картинки (схемы). Одна картинка и один РР 1-1
    
    public async Task<bool> DoesCalcScriptExist(Guid docId)
    {
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                               SELECT EXISTS(
                                             SELECT 1 
                                             FROM oik_doc_calc_scripts 
                                             WHERE id = @DocId
                                            )
                               """;

        return await sql.DbConnection.QueryFirstOrDefaultAsync<bool>(sqlExpr, new { DocId = docId });
    }

    public async Task<CalcScriptDto?> GetDocumentCalcScript(Guid docId)
    {
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        // The table's key column is id, so @DocId is echoed back as doc_id to fill the DTO's
        // document id; with no row the method returns null.
        const string sqlExpr = """
                               SELECT @DocId AS doc_id, script, is_enabled 
                                            FROM oik_doc_calc_scripts 
                                            WHERE id = @DocId
                               """;

        return await sql.DbConnection.QueryFirstOrDefaultAsync<CalcScriptDto>(sqlExpr, new { DocId = docId });
    }

    public async Task SetDocumentCalcScript(CalcScriptDto calcScriptDto)
    {
        ValidateAndThrow(DbValidationAction.InsertOrUpdate);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        // Upsert keyed on id: a new document gets a row and an existing one has script and
        // is_enabled replaced, so callers need not check DoesCalcScriptExist first. Dapper takes
        // DocId, Script and IsEnabled from the DTO's properties.
        const string sqlExpr = """
                               INSERT INTO oik_doc_calc_scripts
                                            (id, script, is_enabled) 
                                            VALUES
                                            (@DocId, @Script, @IsEnabled)
                                            ON CONFLICT (id) DO UPDATE
                                            SET script = @Script, is_enabled = @IsEnabled
                               """;

        await sql.DbConnection.ExecuteAsync(sqlExpr, calcScriptDto);
    }
    
    public async Task UpdateSchemeExtraInfo(Guid id, string jsonExtraInfo)
    {
        ValidateAndThrow(DbValidationAction.Update);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        // CAST to JSON makes PostgreSQL parse the text, so malformed JSON fails the statement and
        // the exception reaches the caller; a null string casts to NULL, leaving the same state as
        // DeleteSchemeExtraInfo.
        const string sqlExpr = """
                               UPDATE oik_doc_scheme 
                                            SET extra_info = CAST(@JsonExtraInfo AS JSON)
                                            WHERE id = @Id
                               """;

        await sql.DbConnection.ExecuteAsync(sqlExpr, new { Id = id, JsonExtraInfo = jsonExtraInfo });
    }
    
    /// <summary>
    /// Clears only extra_info; the scheme row itself stays.
    /// </summary>
    public async Task DeleteSchemeExtraInfo(Guid id)
    {
        ValidateAndThrow(DbValidationAction.Update);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                               UPDATE oik_doc_scheme 
                                            SET extra_info = NULL
                                            WHERE id = @Id
                               """;

        await sql.DbConnection.ExecuteAsync(sqlExpr, new { Id = id});
    }

    /// <summary>
    /// After this GetDocumentCalcScript returns null and DoesCalcScriptExist returns false for the
    /// document.
    /// </summary>
    public async Task DeleteDocumentCalcScript(Guid docId)
    {
        ValidateAndThrow(DbValidationAction.Delete);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = "DELETE FROM oik_doc_calc_scripts WHERE id = @DocId";

        await sql.DbConnection.ExecuteAsync(sqlExpr, new { DocId = docId });
    }
    
    /// <summary>
    /// Enable and Disable share one UPDATE that creates no row, so toggling a document with no
    /// script changes nothing.
    /// </summary>
    public async Task EnableDocumentCalcScript(Guid docId) => await SetDocumentCalcScriptEnabledState(docId, true);
    
    public async Task DisableDocumentCalcScript(Guid docId) => await SetDocumentCalcScriptEnabledState(docId, false);

    private async Task SetDocumentCalcScriptEnabledState(Guid docId, bool isEnabled)
    {
        ValidateAndThrow(DbValidationAction.Update);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();
        
        const string sqlExpr = """
                               UPDATE oik_doc_calc_scripts
                                            SET is_enabled = @IsEnabled 
                                            WHERE id = @DocId
                               """;

        await sql.DbConnection.ExecuteAsync(sqlExpr, new { DocId = docId, IsEnabled = isEnabled });
    }
    #endregion

    #region ЖУРНАЛ СОБЫТИЙ

    /// <summary>
    /// Returns all event tags as id and name in order_ix order; order_ix is used only for sorting
    /// and is not mapped into the result.
    /// </summary>
    public async Task<List<TmEventTag>> GetEventsTags()
    {
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                                    SELECT id, name 
                                    FROM oik_event_log_tags
                                    ORDER BY order_ix
                               """;  
        var res = await sql.DbConnection.QueryAsync<TmEventTag>(sqlExpr);
        return res.ToList();
    }

    /// <summary>
    /// Stores or replaces the note attached to one event-log record, keyed by Elix.
    /// </summary>
    public async Task AddOrUpdateTmEventNotes(TmEventNotesDto notes)
    {
        ArgumentNullException.ThrowIfNull(notes);

        // A note with no comment (null or ""), no time and no tag counts as removed, so its row is
        // deleted instead of an empty row being kept; for example Comment "", Time null, TagId
        // null goes to DeleteTmEventNotes and returns.
        if (string.IsNullOrEmpty(notes.Comment) && notes.Time == null && notes.TagId == null)
        {
            await DeleteTmEventNotes(notes);
            return;
        }

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        // EXCLUDED holds the values of the row that failed to insert, so on a repeated Elix all
        // three note columns are replaced, and a field left null in the DTO overwrites a stored
        // value with NULL.
        const string sqlExpr = """
                                    INSERT INTO oik_event_log_notes
                                    (elix, note_comment, note_time, note_tag_id) 
                                    VALUES
                                    (@Elix, @Comment, @Time, @TagId)
                                    ON CONFLICT (elix) DO UPDATE 
                                    SET note_comment = EXCLUDED.note_comment, 
                                        note_time    = EXCLUDED.note_time, 
                                        note_tag_id  = EXCLUDED.note_tag_id
                               """;
        var param = new
        {
            Elix = notes.Elix.ToByteArray(), // Bug in Npgsql https://github.com/npgsql/npgsql/issues/4466
            notes.Comment, 
            notes.Time, 
            notes.TagId
        };

        await sql.DbConnection.ExecuteAsync(sqlExpr, param);
    }

    /// <summary>
    /// Deletes by the same byte-array form of Elix that the insert uses; both methods must convert
    /// the key the same way for the delete to match the stored row.
    /// </summary>
    public async Task DeleteTmEventNotes(TmEventNotesDto notes)
    {
        ArgumentNullException.ThrowIfNull(notes);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                                    DELETE FROM oik_event_log_notes WHERE elix = @Elix
                               """;

        var param = new {Elix = notes.Elix.ToByteArray()}; // Bug in Npgsql https://github.com/npgsql/npgsql/issues/4466
        
        await sql.DbConnection.ExecuteAsync(sqlExpr, param);
    }

    #endregion
    
    #region ЖУРНАЛ ДЕЙСТВИЙ ПОЛЬЗОВАТЕЛЯ

    /// <summary>
    /// Same flow as the event-log notes, keyed by the user-action record Id, which is passed as is
    /// rather than converted to bytes.
    /// </summary>
    public async Task AddOrUpdateUserActionNotes(UserActionNotesDto notes)
    {
        ArgumentNullException.ThrowIfNull(notes);

        // An all-empty note deletes the row instead, so an empty note is never kept stored.
        if (string.IsNullOrEmpty(notes.Comment) && notes.Time == null && notes.TagId == null)
        {
            await DeleteUserActionNotes(notes);
            return;
        }

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                               INSERT INTO oik_user_actions_log_notes
                                                (id, note_comment, note_time, note_tag_id) 
                                                VALUES
                                                (@Id, @Comment, @Time, @TagId)
                                                ON CONFLICT (id) DO UPDATE 
                                                SET note_comment = EXCLUDED.note_comment, 
                                                    note_time    = EXCLUDED.note_time, 
                                                    note_tag_id  = EXCLUDED.note_tag_id
                               """;

        var param = new
        {
            Id = notes.Id, 
            notes.Comment, 
            notes.Time, 
            notes.TagId
        };
        
        await sql.DbConnection.ExecuteAsync(sqlExpr, param);
    }
    
    public async Task DeleteUserActionNotes(UserActionNotesDto notes)
    {
        ArgumentNullException.ThrowIfNull(notes);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                                    DELETE FROM oik_user_actions_log_notes WHERE id = @Id
                                """;

        var param = new {Id = notes.Id}; 
        
        await sql.DbConnection.ExecuteAsync(sqlExpr, param);
    }
    
    #endregion

    #region ГРАФИКИ ПРОГНОЗА

    /// <summary>
    /// Returns every forecast chart row sorted by object name, copied into a list.
    /// </summary>
    public async Task<IReadOnlyCollection<GraphicPlanDto>> GetGraphicPlans()
    {
        ValidateAndThrow(DbValidationAction.Select);
        
        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = "SELECT * FROM oik_plan_charts ORDER BY object_name";

        var res = await sql.DbConnection.QueryAsync<GraphicPlanDto>(sqlExpr);
        return res.ToList();
    }

    public async Task<Guid> CreateGraphicPlan(GraphicPlanDto plan)
    {
        ValidateAndThrow(DbValidationAction.Insert);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        // An empty Guid is replaced by a new one on the passed DTO itself, so the caller's object
        // carries the stored id as well as the return value.
        if (plan.Id == Guid.Empty)
        {
            plan.Id = Guid.NewGuid();
        }

        const string sqlExpr = """
                               INSERT INTO oik_plan_charts
                                   (id, object_name, plan_tma, fact_tma, plan_step, fault_margin_upper, fault_margin_lower, nominal)
                               VALUES
                                   (@Id, @ObjectName, @PlanTma, @FactTma, @PlanStep, @FaultMarginUpper, @FaultMarginLower, @Nominal)
                               """;

        // Dapper reads each @ parameter from the DTO property of the same name.
        await sql.DbConnection.ExecuteAsync(sqlExpr, plan);
        return plan.Id;
    }

    /// <summary>
    /// Rewrites all data columns of the row matching plan.Id; an id with no row updates nothing.
    /// </summary>
    public async Task UpdateGraphicPlan(GraphicPlanDto plan)
    {
        ValidateAndThrow(DbValidationAction.Update);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = """
                               UPDATE oik_plan_charts SET
                                   object_name        = @ObjectName,
                                   plan_tma           = @PlanTma,
                                   fact_tma           = @FactTma,
                                   plan_step          = @PlanStep,
                                   fault_margin_upper = @FaultMarginUpper,
                                   fault_margin_lower = @FaultMarginLower,
                                   nominal            = @Nominal
                               WHERE id = @Id
                               """;

        await sql.DbConnection.ExecuteAsync(sqlExpr, plan);
    }
    
    /// <summary>
    /// An unknown id deletes nothing.
    /// </summary>
    public async Task DeleteGraphicPlan(Guid id)
    {
        ValidateAndThrow(DbValidationAction.Delete);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();

        const string sqlExpr = "DELETE FROM oik_plan_charts WHERE id = @Id";

        await sql.DbConnection.ExecuteAsync(sqlExpr, new { Id = id });
    }
    
    // The synchronous forms the plan list calls; run off the calling (UI) thread.

    public IReadOnlyCollection<GraphicPlanDto> DbReadGraphicPlans() => Task.Run(() => GetGraphicPlans()).GetAwaiter().GetResult();

    /// <summary>
    /// Task.Run starts the async method on a pool thread, so its awaits need not resume on the
    /// blocked caller's thread; GetAwaiter().GetResult() then waits and rethrows the original
    /// exception rather than an AggregateException. The returned id is dropped here but is still
    /// written into plan.Id.
    /// </summary>
    public void DbInsertGraphicPlan(GraphicPlanDto plan) => Task.Run(() => CreateGraphicPlan(plan)).GetAwaiter().GetResult();

    /// <summary>
    /// Same blocking pattern as DbInsertGraphicPlan.
    /// </summary>
    public void DbUpdateGraphicPlan(GraphicPlanDto plan) => Task.Run(() => UpdateGraphicPlan(plan)).GetAwaiter().GetResult();

    /// <summary>
    /// Same blocking pattern; an unknown id deletes nothing.
    /// </summary>
    public void DbDeleteGraphicPlan(Guid id) => Task.Run(() => DeleteGraphicPlan(id)).GetAwaiter().GetResult();

    #endregion

    #region ЗАГРУЗКА КАРТЫ

    /// <summary>
    /// Reads map centre and zoom from the first row of oik_map_v2; with no ORDER BY the choice
    /// among several rows is left to the database, and an empty table gives null.
    /// </summary>
    public async Task<MapV2Dto?> GetMapInfo()
    {
        ValidateAndThrow(DbValidationAction.Select);

        using var sql = _infr.CreateOikSqlConnection();
        await sql.OpenAsync();
        
        const string sqlExpr = """
                               SELECT center_latitude, center_longitude, zoom 
                                            FROM oik_map_v2
                               """;

        return await sql.DbConnection.QueryFirstOrDefaultAsync<MapV2Dto>(sqlExpr);
    }

    #endregion
}
