/*
 * Reads and writes the client's data in the PostgreSQL OIK database: per-user JSON and XML
 * settings, application settings, scheme widgets, document overlays, event filter templates, event
 * tags, UI items, pages and the CIM model. Each method opens its own connection through the
 * infrastructure, runs raw Npgsql commands or Dapper queries, and disposes the connection before
 * it returns. Writers first call ValidateAndThrow, which turns the server service's connection
 * state into an exception, so a missing or read-only connection stops a write before any SQL runs.
 * Per-user rows are keyed by the user service's id, and two readers fall back to the row with
 * userid -1.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Npgsql;
using NpgsqlTypes;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using System.Data;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.IO;
using AppBaseNs.TmServices;

namespace AppBaseNs.DataServices
{
    public partial class DbService
    {
        /// <summary>
        /// Codes stored in the contenttype column of the item tables. ReadEventsFilterTemplates
        /// filters on them, and DbUpdateAppSettings writes ItemContentIsOther. The values are not
        /// declared in numeric order: sound is 1.
        /// </summary>
        public const short ItemContentIsOther = 0;
        public const short ItemContentIsBarsTemplate = 2;
        public const short ItemContentIsCurrentEventsFilterTemplate = 3;
        public const short ItemContentIsArchiveEventsFilterTemplate = 4;
        public const short ItemContentIsSound = 1;
        /// <summary>
        /// Ids of fixed rows in oik_itembynumid. DbReadAppSettings and DbUpdateAppSettings read and
        /// write row 100.
        /// </summary>
        public const int ItemIdForAppSettings = 100;
        public const int ItemIdForDocTagsSort = 101;

        public const int ItemIdForSoundOfNoConnection = 1;
        public const int ItemIdForSoundOfBell = 2;
        /// <summary>
        /// Derived ids: 1 + 9 gives 10 for event 0, and each next constant adds 1, so events 1, 2
        /// and 3 are 11, 12 and 13.
        /// </summary>
        public const int ItemIdForSoundOfEvent0 = ItemIdForSoundOfNoConnection + 9;
        public const int ItemIdForSoundOfEvent1 = ItemIdForSoundOfEvent0 + 1;
        public const int ItemIdForSoundOfEvent2 = ItemIdForSoundOfEvent1 + 1;
        public const int ItemIdForSoundOfEvent3 = ItemIdForSoundOfEvent2 + 1;

        public const int SoundsTimestamp = 100;

        public const int CimImplementationVersion = 201;

        
        /// <summary>
        /// Set once in the constructor. _serverService supplies the connection state for Validate,
        /// and _userService supplies the current user's id and name for the per-user rows.
        /// </summary>
        private readonly Infrastructure _infr;
        private readonly IServerService _serverService;
        private readonly IUserService _userService;

        /// <summary>
        /// Fills in, in place, the name, scheme binding and main TM status of each given equipment
        /// item from its id. A null or empty list returns before any connection is opened.
        /// </summary>
        public async Task UpdateCimEquipmentInfo(IReadOnlyList<CimEquipmentInfo> equipment)
        {
            if (equipment.IsNullOrEmpty())
                return;

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                // UNNEST WITH ORDINALITY numbers the requested ids 1..n. The RIGHT JOIN keeps a
                // row for each requested id even when no equipment row matches, and those columns
                // then come back NULL. The LEFT JOINs add the address and name of the current
                // status bound as the main TM status, or NULL when there is none. ORDER BY t.i
                // returns the rows in input order.
                const string sqlCim = @"SELECT eq.name AS name, 
                                   eq.scheme_id AS tob_scheme, 
                                   eq.scheme_item_type AS tob_type, 
                                   eq.scheme_item_id AS tob_object,
                                   ts.tma_str AS tm_status_addr,
                                   ts.name AS tm_status_name
                            FROM oik_cim_equipment AS eq
                              RIGHT JOIN UNNEST(@IdsArray) WITH ORDINALITY t (id,i)
                                ON eq.id = t.id
                              LEFT JOIN oik_sch_bindings b
                                ON b.binding_type = @MainTmStatusBinding AND b.tob_scheme = eq.scheme_id AND b.tob_object = eq.scheme_item_id
                              LEFT JOIN oik_cur_ts ts
                                ON ts.tma = b.tma
                            ORDER BY t.i";

                // The id array is sent as one PostgreSQL array parameter for UNNEST, so the whole
                // list costs one round trip.
                var requestParams = new
                {
                    IdsArray = equipment.Select(eq => eq.Id).ToArray(),
                    MainTmStatusBinding = TobBindingType.MainTmStatus
                };

                var list = (await sql.DbConnection.QueryAsync<CimEquipmentInfo>(sqlCim, requestParams))
                    .ToList();

                // The idx-th result row is written back to the idx-th input item, so this relies
                // on the rows matching the ids in order and count. For example, ids [A, B] where B
                // is unknown give row 0 for A and a row of NULLs for B, so B's fields are
                // overwritten with empty or default values.
                list.ForEach((dto, idx) =>
                {
                    equipment[idx].Name = dto.Name;
                    equipment[idx].TobScheme = dto.TobScheme;
                    equipment[idx].TobType = dto.TobType;
                    equipment[idx].TobObject = dto.TobObject;
                    equipment[idx].TmStatusAddr = dto.TmStatusAddr;
                    equipment[idx].TmStatusName = dto.TmStatusName;
                });
            }
        }

        /// <summary>
        /// Returns the name and diagram data of the scheme with the given id. The result is the
        /// default value when no gen1_scheme row has that id.
        /// </summary>
        public async Task<DocumentCimSchemeDto> GetCimSchemeDto(Guid docId)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string cmdText = @"SELECT name, diagram_data AS content
                            FROM gen1_scheme
                            WHERE id = @Id";

                return await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentCimSchemeDto>(cmdText, new { Id = docId });
            }
        }

        public async Task<Dictionary<string, string>> GetCimStyles()
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string cmdText = @"SELECT style_key, xml1
                            FROM oik_me_style";

                // Dapper maps the two columns by position into the tuple, so Item1 is style_key
                // and Item2 is xml1.
                var tuples = await sql.DbConnection.QueryAsync<(string, string)>(cmdText);

                // ToDictionary throws if two rows share a style_key or if a key is NULL.
                return tuples.ToDictionary(st => st.Item1, st => st.Item2);
            }
        }

        public async Task<Dictionary<Guid, string>> GetCimCustomElementsLibrary()
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string cmdText = @"SELECT id, json1
                            FROM oik_me_libitem";

                var tuples = await sql.DbConnection.QueryAsync<(Guid, string)>(cmdText);

                // Keys are the library item ids and values the raw json1 text. A duplicate id
                // would make ToDictionary throw.
                return tuples.ToDictionary(st => st.Item1, st => st.Item2);
            }
        }

        /// <summary>
        /// The monitor id is appended directly: "Main" gives "LiveEventsGridSettingsMain", and a
        /// null id gives the bare prefix.
        /// </summary>
        public static string GetIdForLiveEventsGridSettings(string eventMonitorId)
        {
            return @$"LiveEventsGridSettings{eventMonitorId}";
        }

        public static string GetIdForArchEventsGridSettings()
        {
            return @"ArchEventsGridSettings";
        }

        public static string GetIdForAlertsGridSettings()
        {
            return @"AlertsGridSettings";
        }

        /// <summary>
        /// The Dapper flag is a process-wide static setting, and every construction sets it again.
        /// It affects every Dapper mapping in the process, not only this service.
        /// </summary>
        public DbService(Infrastructure infr)
        {
            _infr = infr;
            _serverService = infr.ServerService;
            _userService = infr.UserService;
            // As the services' DbService: snake_case columns (tm_status_addr) bind to TmStatusAddr-style properties.
            Dapper.DefaultTypeMap.MatchNamesWithUnderscores = true;
        }

        public DbValidationResult Validate(DbValidationAction action)
        {
            // NoConnection is checked first, so it wins for reads as well. ReadOnly is reported
            // only when the action shares a bit with Write, which means reads on a read-only
            // connection still pass as Ok.
            var cs = _serverService.SqlConnectionState;
            if (cs == SqlConnectionState.NoConnection)
                return DbValidationResult.NoConnection;
            else if ((action & DbValidationAction.Write) != 0 && cs == SqlConnectionState.ReadOnly)
                return DbValidationResult.ReadOnly;
            else
                return DbValidationResult.Ok;
        }

        public bool TryValidate(DbValidationAction action)
        {
            return Validate(action) == DbValidationResult.Ok;
        }

        /// <summary>
        /// An Ok result matches no case and the method returns normally. Each of the other results
        /// throws an exception built for the given action.
        /// </summary>
        public void ValidateAndThrow(DbValidationAction action)
        {
            var result = Validate(action);
            switch (result)
            {
                case DbValidationResult.ReadOnly:
                    throw DbValidationException.CreateReadOnly(action);
                case DbValidationResult.NoConnection:
                    throw DbValidationException.CreateNoConnection(action);
            }
        }

        /// <summary>
        /// Looks only in the 'oik' schema. A null name is sent as DBNull, and tablename = NULL
        /// never matches, so the result is false.
        /// </summary>
        public bool SqlTableExists(string tableName)
        {
            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"SELECT EXISTS ( SELECT 1 FROM pg_tables WHERE schemaname = 'oik' AND tablename = @tablename)";
                    command.Parameters.AddWithValue("tablename", NpgsqlDbType.Varchar, (object)tableName ?? DBNull.Value);
                    // The null fallback turns a missing scalar into false instead of a failed
                    // cast.
                    return (bool)(command.ExecuteScalar() ?? false);
                }
            }
        }

        /// <summary>
        /// fromClause is pasted after "select 1" and must begin with FROM. For example, "FROM
        /// oik_user WHERE userid=5" runs "SELECT exists(select 1 FROM oik_user WHERE userid=5)".
        /// </summary>
        public bool Exists(string fromClause)
        {
            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    return Exists(command, fromClause);
                }
            }
        }

        /// <summary>
        /// Reuses the caller's command and replaces its CommandText. Callers run this before adding
        /// parameters, then set their own text on the same command.
        /// </summary>
        private bool Exists(IDbCommand command, string fromClause)
        {
            command.CommandText = $"SELECT exists(select 1 {fromClause})";
            return (bool) command.ExecuteScalar();
        }

        /// <summary>
        /// Reads the json1 column of the user's row, or of the default row, through
        /// DbReadUserJsonData. The result stays null before login or when no JSON is stored.
        /// </summary>
        public void DbReadEventBrokerConfiguration(out TmEventBrokerDto dto)
        {
            dto = null;
            DbReadUserJsonData("json1", out var json);
            if (string.IsNullOrEmpty(json))
                return;

            JsonSerializerSettings serSettings = null;
            // This looks for "Sets" between characters 1 and 8 of the JSON, so it only matches
            // near the start of the text. When found, TemporaryContractResolver is used for
            // deserialising. The search range is limited to the length of the string.
            if (json.IndexOf(@"Sets", 1, Math.Min(8, json.Length - 1)) != -1)
            {
                serSettings = new JsonSerializerSettings { ContractResolver = new TemporaryContractResolver() };
            }
            // When serSettings is null, Json.NET's default settings apply.
            dto = JsonConvert.DeserializeObject<TmEventBrokerDto>(json, serSettings);
        }

        /// <summary>
        /// A parse failure is written to the console and yields a fresh default UserSettingsDto. A
        /// null result therefore means only that there was no stored JSON or no login.
        /// </summary>
        public void DbReadUserSettings(out UserSettingsDto dto)
        {
            dto = null;
            DbReadUserJsonData("json2", out var json);
            if (string.IsNullOrEmpty(json))
                return;
            try
            {
                dto = JsonConvert.DeserializeObject<UserSettingsDto>(json);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                dto = new UserSettingsDto();
            }
        }

        /// <summary>
        /// Both the own-row query and the fallback query are built from jsonColumn as SQL text;
        /// callers pass "json1" or "json2". Before login the result stays null.
        /// </summary>
        private void DbReadUserJsonData(string jsonColumn, out string jsonContent)
        {
            jsonContent = null;
            if (!_infr.LoginInfo.IsLoginDone)
                return;

            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $@"SELECT {jsonColumn} FROM oik_user WHERE userid=@userid";
                    command.Parameters.AddWithValue("userid", NpgsqlDbType.Integer, _userService.GetUserId());
                    // A NULL column or a non-string value becomes null through the as cast. That
                    // null, like an empty string, sends the read on to the shared row with userid
                    // -1.
                    jsonContent = command.ExecuteScalar() as string;
                    if (!string.IsNullOrEmpty(jsonContent))
                        return;
                    // This reuses the same command. The userid parameter stays attached, but this
                    // text does not use it.
                    command.CommandText = $@"SELECT {jsonColumn} FROM oik_user WHERE userid=-1";
                    jsonContent = command.ExecuteScalar() as string;
                }
            }
        }

        /// <summary>
        /// Has no login check. Reads row 100 of oik_itembynumid and leaves dto null when the row or
        /// its json1 is missing or empty.
        /// </summary>
        public void DbReadAppSettings(out AppSettingsDto dto)
        {
            dto = null;
            string json;
            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"SELECT json1 FROM oik_itembynumid WHERE id=@id";
                    command.Parameters.AddWithValue("id", NpgsqlDbType.Integer, ItemIdForAppSettings);
                    json = command.ExecuteScalar() as string;
                    if (string.IsNullOrEmpty(json))
                        return;
                    dto = JsonConvert.DeserializeObject<AppSettingsDto>(json);
                    return;
                }
            }
        }

        /// <summary>
        /// Serialises with Json.NET defaults and stores the result in json1 of the current user's
        /// row.
        /// </summary>
        public void DbUpdateEventBrokerConfiguration(TmEventBrokerDto dto)
        {
            var json = JsonConvert.SerializeObject(dto);
            DbUpdateUserJsonData("json1", json);
        }

        /// <summary>
        /// Stores the settings JSON in json2 of the current user's row. It has no effect before
        /// login.
        /// </summary>
        public void DbUpdateUserSettings(UserSettingsDto dto)
        {
            var json = JsonConvert.SerializeObject(dto);
            DbUpdateUserJsonData("json2", json);
        }

        /// <summary>
        /// Does nothing before login, and throws when the connection is missing or read-only.
        /// Otherwise it updates the user's row if one exists, or inserts a new row with the user's
        /// name in autoinfo. The user id is read once, so the existence check and the write use the
        /// same id.
        /// </summary>
        public void DbUpdateUserJsonData(string jsonColumn, string jsonContent)
        {
            if (!_infr.LoginInfo.IsLoginDone)
                return;

            ValidateAndThrow(DbValidationAction.InsertOrUpdate);
            int userid = _userService.GetUserId();
            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // The user id is an integer, so it is written into the text of the existence
                    // check as a number.
                    bool exists = Exists(command, $"FROM oik_user WHERE userid={userid}");
                    command.CommandText = exists
                        ? $@"UPDATE oik_user SET {jsonColumn}=@json WHERE userid=@userid"
                        : $@"INSERT INTO oik_user(userid,autoinfo, {jsonColumn}) VALUES(@userid,@info, @json)";
                        
                    // The parameters are added after the Exists call, because that call replaced
                    // CommandText on the same command. The info parameter is used only by the
                    // INSERT text.
                    command.Parameters.AddWithValue("userid", NpgsqlDbType.Integer, userid);
                    command.Parameters.AddWithValue("info", NpgsqlDbType.Varchar, _userService.GetName());
                    command.Parameters.AddWithValue("json", NpgsqlDbType.Text, jsonContent);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns silently, without an error, when the user is not logged in or may not edit
        /// global client settings.
        /// </summary>
        public void DbUpdateAppSettings(AppSettingsDto dto)
        {
            if (!_infr.LoginInfo.IsLoginDone || !_infr.UserService.CanEditGlobalClientSettings())
                return;

            ValidateAndThrow(DbValidationAction.InsertOrUpdate);
            var json = JsonConvert.SerializeObject(dto);
            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // The insert branch also sets contenttype 0 (ItemContentIsOther) and a fixed
                    // label in txt1.
                    bool exists = Exists(command, $"FROM oik_itembynumid WHERE id={ItemIdForAppSettings}");
                    command.CommandText = exists
                        ? $@"UPDATE oik_itembynumid SET json1=@json WHERE id=@id"
                        : $@"INSERT INTO oik_itembynumid(id,contenttype,json1,txt1) VALUES(@id,@contenttype,@json,'app settings')";

                    command.Parameters.AddWithValue("id", NpgsqlDbType.Integer, ItemIdForAppSettings);
                    command.Parameters.AddWithValue("contenttype", NpgsqlDbType.Integer, ItemContentIsOther);
                    command.Parameters.AddWithValue("json", NpgsqlDbType.Text, json);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A null xmlContent deletes the scheme's widgets row if there is one. Any other value
        /// updates the existing row or inserts a new one, keyed by (sch_scope, sch_id).
        /// </summary>
        public void DbUpdateWidgets(int schemeScope, string schemeId, string xmlContent)
        {
            ValidateAndThrow(DbValidationAction.InsertOrUpdate);
            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $@"SELECT exists(select 1 FROM oik_sch_widgets WHERE sch_scope=@sch_scope AND sch_id=@sch_id)";
                    command.Parameters.AddWithValue("sch_scope", NpgsqlDbType.Integer, schemeScope);
                    command.Parameters.AddWithValue("sch_id", NpgsqlDbType.Varchar, schemeId);
                    var exObj = command.ExecuteScalar();
                    // A null scalar ends the call without writing anything.
                    if (exObj == null)
                        return;
                    bool exists = (bool)exObj;

                    if (xmlContent == null)
                    {
                        //Removing widgets
                        if (exists)
                        {
                            // A delete needs the Delete check as well as the InsertOrUpdate check
                            // made at the start.
                            ValidateAndThrow(DbValidationAction.Delete);
                            command.CommandText = $@"DELETE FROM oik_sch_widgets WHERE sch_scope=@sch_scope AND sch_id=@sch_id";
                            command.Parameters.AddWithValue("sch_scope", NpgsqlDbType.Integer, schemeScope);
                            command.Parameters.AddWithValue("sch_id", NpgsqlDbType.Varchar, schemeId);
                            command.ExecuteNonQuery();
                        }
                        return;
                    }

                    command.CommandText = exists
                        ? $@"UPDATE oik_sch_widgets SET xmlwidgets=@xmlwidgets WHERE sch_scope=@sch_scope AND sch_id=@sch_id"
                        : $@"INSERT INTO oik_sch_widgets(sch_scope,sch_id,xmlwidgets) VALUES(@sch_scope,@sch_id,@xmlwidgets)";

                    command.Parameters.AddWithValue("sch_scope", NpgsqlDbType.Integer, schemeScope);
                    command.Parameters.AddWithValue("sch_id", NpgsqlDbType.Varchar, schemeId);
                    command.Parameters.AddWithValue("xmlwidgets", NpgsqlDbType.Xml, xmlContent);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns null when the scheme has no widgets row or its xmlwidgets is NULL.
        /// </summary>
        public async Task<string> DbReadWidgetsXmlAsync(int schemeScope, string schemeId)
        {
            using (var connection = _infr.CreateOikSqlConnection())
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $@"SELECT xmlwidgets FROM oik_sch_widgets WHERE sch_scope=@sch_scope AND sch_id=@sch_id";
                    command.Parameters.AddWithValue("sch_scope", NpgsqlDbType.Integer, schemeScope);
                    command.Parameters.AddWithValue("sch_id", NpgsqlDbType.Varchar, schemeId);
                    return await command.ExecuteScalarAsync() as string;
                }
            }
        }

        /// <summary>
        /// schemeId is converted with ToString to match the varchar sch_id; a Guid, for example,
        /// passes its string form. A null schemeId throws NullReferenceException.
        /// </summary>
        public async Task<int> GetWidgetsCount(int schemeScope, object schemeId)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string cmdText = @"SELECT count(*) FROM oik_sch_widgets WHERE sch_scope=@SchemeScope AND sch_id=@SchemeId";

                var reqPars = new
                {
                    SchemeScope = schemeScope,
                    SchemeId = schemeId.ToString()
                };
                return await sql.DbConnection.QueryFirstOrDefaultAsync<int>(cmdText, reqPars);
            }
        }

        /// <summary>
        /// ORDER BY userid DESC puts the user's own row before the default row -1. For user 7 with
        /// both rows, row 7 is returned even when its xmlcontent is NULL. The fallback applies only
        /// when the user has no row at all.
        /// </summary>
        public void DbReadEnvironmentData(out string xmlContent)
        {
            xmlContent = null;
            if (!_infr.LoginInfo.IsLoginDone)
                return;

            int userId = _userService.GetUserId();
            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                string cmdText = $@"SELECT xmlcontent FROM oik_user WHERE userid=@UserId OR userid=-1 ORDER BY userid DESC";
                xmlContent = connection.DbConnection.QueryFirstOrDefault<string>(cmdText, new { UserId = userId });
            }
        }

        /// <summary>
        /// Uses the same exists-then-update-or-insert pattern as DbUpdateUserJsonData, but writes
        /// the xml column xmlcontent. It has no effect before login.
        /// </summary>
        public void DbUpdateEnvironmentData(string xmlContent)
        {
            if (!_infr.LoginInfo.IsLoginDone)
                return;

            ValidateAndThrow(DbValidationAction.InsertOrUpdate);
            var userid = _userService.GetUserId();
            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    bool exists = Exists(command, $"FROM oik_user WHERE userid={userid}");
                    command.CommandText = exists
                        ? $@"UPDATE oik_user SET xmlcontent=@xmlcontent WHERE userid=@userid"
                        : $@"INSERT INTO oik_user(userid,autoinfo, xmlcontent) VALUES(@userid,@info, @xmlcontent)";

                    command.Parameters.AddWithValue("userid", NpgsqlDbType.Integer, userid);
                    command.Parameters.AddWithValue("info", NpgsqlDbType.Varchar, _userService.GetName());
                    command.Parameters.AddWithValue("xmlcontent", NpgsqlDbType.Xml, xmlContent);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns null instead of an empty list when the user has no rows. Each factoryid string
        /// is turned back into a VarKey.
        /// </summary>
        public List<(VarKey factoryId, string overlaysXml, string customXml)> DbReadDocCustomization()
        {
            var userId = _userService.GetUserId();
            var res = new List<(VarKey, string, string)>();

            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                var cmdText = @"SELECT factoryid, overlays, customxml FROM oik_doc_customization WHERE userid = @UserId";
                res.AddRange(connection.DbConnection
                    .Query<(string, string, string)>(cmdText, new { UserId = userId })
                    .Select(item => (VarKey.Deserialize(item.Item1), item.Item2, item.Item3)));
            }

            return res.Count == 0 ? null : res;
        }

        /// <summary>
        /// Rows are keyed by (serialised factory id, user id). A null xmlContent with no row writes
        /// nothing. A null xmlContent with an existing row stores NULL overlays but keeps the row.
        /// An insert sets only overlays.
        /// </summary>
        public void DbUpdateDocOverlays(VarKey factoryId, string xmlContent)
        {
            ValidateAndThrow(DbValidationAction.InsertOrUpdate);
            var userid = _userService.GetUserId();
            string factoryIdStr = factoryId.SerializeToString();
            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $@"SELECT exists(select 1 FROM oik_doc_customization WHERE factoryid=@factoryid AND userid=@userid)";
                    command.Parameters.AddWithValue("userid", NpgsqlDbType.Integer, userid);
                    command.Parameters.AddWithValue("factoryid", NpgsqlDbType.Varchar, factoryIdStr);
                    var exObj = command.ExecuteScalar();
                    // A null scalar ends the call without writing anything.
                    if (exObj == null)
                        return;
                    bool exists = (bool)exObj;
                    if (!exists && xmlContent == null)
                        return;

                    command.CommandText = exists
                        ? $@"UPDATE oik_doc_customization SET overlays=@overlays WHERE factoryid=@factoryid AND userid=@userid"
                        : $@"INSERT INTO oik_doc_customization(userid, factoryid, overlays) VALUES(@userid, @factoryid, @overlays)";

                    command.Parameters.AddWithValue("userid", NpgsqlDbType.Integer, userid);
                    command.Parameters.AddWithValue("factoryid", NpgsqlDbType.Varchar, factoryIdStr);
                    command.Parameters.AddWithValue("overlays", NpgsqlDbType.Xml, (object)xmlContent ?? DBNull.Value);
                    command.ExecuteNonQuery();
                }
            }
        }

        static public TmEventFilter DtoToEventFilter(DbNamedItemDto dto)
        {
            // Null-conditional access lets a null dto pass two nulls, which gives an empty filter.
            return DtoToEventFilter(dto?.Json1, dto?.XmlContent);
        }

        /// <summary>
        /// JSON takes precedence over XML. A non-empty XML string is parsed only when json1 is
        /// null. When both are null, or the XML is empty, the result is a new empty filter.
        /// </summary>
        static public TmEventFilter DtoToEventFilter(string json1, string xmlContent)
        {
            if (json1 != null)
            {
                return JsonConvert.DeserializeObject<TmEventFilter>(json1);
            }
            else if (xmlContent != null && !string.IsNullOrEmpty(xmlContent))
            {
                return TmEventFilterHelper.BuildFromXmlString(xmlContent);
            }
            else
            {
                return new TmEventFilter();
            }
        }

        /// <summary>
        /// Reads the templates stored with content type 3.
        /// </summary>
        public List<DbNamedItemDto> ReadCurrentEventsFilterTemplates()
        {
            return ReadEventsFilterTemplates(ItemContentIsCurrentEventsFilterTemplate);
        }

        /// <summary>
        /// The scope number is written into the SQL text, and columns are read by position. name
        /// and xmlcontent are read with GetString, which throws on NULL. ownerid and orderix map
        /// NULL to 0, and json1 maps NULL to null.
        /// </summary>
        public List<DbNamedItemDto> ReadEventsFilterTemplates(short scope)
        {
            var res = new List<DbNamedItemDto>();
            using (var connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $@"SELECT id, name, locked, xmlcontent, ownerid, orderix, json1 FROM oik_itembyguid_withname WHERE contenttype={scope}";
                    using (var reader = command.ExecuteReader(CommandBehavior.Default))
                    {
                        while (reader.Read())
                        {
                            var dto = new DbNamedItemDto
                            {
                                ContentType = scope,
                                Id = reader.GetGuid(0),
                                Name = reader.GetString(1),
                                IsLocked = reader.GetBoolean(2),
                                XmlContent = reader.GetString(3),
                                OwnerId = reader.IsDBNull(4) ? 0 : reader.GetInt32(4),
                                OrderIx = reader.IsDBNull(5) ? 0 : reader.GetInt32(5),
                                Json1 = reader.IsDBNull(6) ? null : reader.GetString(6)
                            };
                            res.Add(dto);
                        }
                    }
                }
            }
            return res;
        }

        public DbNamedItemDto AddCurrentEventsFilterTemplate(TmEventFilter filter, string newName)
        {
            return AddEventsFilterTemplate(ItemContentIsCurrentEventsFilterTemplate, filter, newName);
        }

        public DbNamedItemDto AddArchiveEventsFilterTemplate(TmEventFilter filter, string newName)
        {
            return AddEventsFilterTemplate(ItemContentIsArchiveEventsFilterTemplate, filter, newName);
        }

        /// <summary>
        /// The debug flag decides the storage format. With it set, the filter goes to Json1 and
        /// XmlContent stays null; otherwise it is stored as XML with root "filter".
        /// DtoToEventFilter reads either form. The new item gets a fresh Guid, the current user as
        /// owner and order 0, and that same dto is returned.
        /// </summary>
        DbNamedItemDto AddEventsFilterTemplate(short scope, TmEventFilter filter, string newName)
        {
            string xmlContent = null;
            string json1 = null;
            if (Belbeno.Oik.Utils.DebugUtils.IsEventsNewVersion)
            {
                json1 = JsonConvert.SerializeObject(filter);
            }
            else
            {
                xmlContent = TmEventFilterHelper.SerializeToXmlString(filter, "filter");
            }

            var dto = new DbNamedItemDto
            {
                Id = Guid.NewGuid(),
                ContentType = scope,
                Name = newName,
                XmlContent = xmlContent,
                OwnerId = _userService.GetUserId(),
                OrderIx = 0,
                Json1 = json1
            };

            AddNamedItem(dto);
            return dto;
        }

        /// <summary>
        /// Writes JSON whatever the debug flag says. On a later read through DtoToEventFilter, a
        /// non-null Json1 is used before XmlContent.
        /// </summary>
        public void UpdateArchiveEventsFilterTemplate(Guid id, TmEventFilter filter)
        {
            string json1 = JsonConvert.SerializeObject(filter);
            UpdateNamedItemJson1(id, json1);
        }

        #region The data context's collections (DataContext)

        /// <summary>Checks that the user may do the action, then runs the statement with its parameters.</summary>
        private void DbExecute(DbValidationAction action, string statement, object param)
        {
            // Validation runs before the connection is created, so a failed check opens nothing.
            ValidateAndThrow(action);
            using var sql = _infr.CreateOikSqlConnection();
            sql.Open();
            sql.DbConnection.Execute(statement, param);
        }

        // Event tags

        public void DbInsertEventTag(TmEventTag tag)
        {
            // Dapper binds the tag's Id, Name and OrderIx properties by name.
            DbExecute(DbValidationAction.Insert, "INSERT INTO oik_event_log_tags (id, name, order_ix) VALUES (@Id, @Name, @OrderIx)", tag);
        }

        public void DbUpdateEventTagName(Guid id, string name)
        {
            DbExecute(DbValidationAction.Update, "UPDATE oik_event_log_tags SET name = @Name WHERE id = @Id", new { Id = id, Name = name });
        }

        public void DbDeleteEventTag(Guid id)
        {
            DbExecute(DbValidationAction.Delete, "DELETE FROM oik_event_log_tags WHERE id = @Id", new { Id = id });
        }

        public void DbUpdateEventTagsOrder(IEnumerable<TmEventTag> tags)
        {
            // Given a sequence as param, Dapper runs the UPDATE once for each tag, with that tag's
            // Id and OrderIx.
            DbExecute(DbValidationAction.Update, "UPDATE oik_event_log_tags SET order_ix = @OrderIx WHERE id = @Id", tags);
        }

        // The user's saved UI settings (grid layouts), by a string id

        public List<DbUiItemDto> DbReadUiItems()
        {
            using var sql = _infr.CreateOikSqlConnection();
            sql.Open();
            // xml1 is cast to text so Dapper can map it to a string. Only the current user's items
            // are returned.
            return sql.DbConnection.Query<DbUiItemDto>("SELECT id, xml1::text AS xml1 FROM oik_uiitem WHERE ownerid = @OwnerId",
                new { OwnerId = _userService.GetUserId() }).ToList();
        }

        public void DbSaveUiItem(DbUiItemDto dto)
        {
            // Upsert keyed by (ownerid, id). The owner is always the current user, and the string
            // Xml1 is cast to xml in SQL.
            DbExecute(DbValidationAction.InsertOrUpdate, @"INSERT INTO oik_uiitem (ownerid, id, xml1) VALUES (@OwnerId, @Id, @Xml1::xml)
                                       ON CONFLICT (ownerid, id) DO UPDATE SET xml1 = EXCLUDED.xml1",
                new { OwnerId = _userService.GetUserId(), dto.Id, dto.Xml1 });
        }

        public void DbDeleteUiItem(string id)
        {
            DbExecute(DbValidationAction.Delete, "DELETE FROM oik_uiitem WHERE ownerid = @OwnerId AND id = @Id",
                new { OwnerId = _userService.GetUserId(), Id = id });
        }

        // Pages (bookmarks): the user's own and the public pages of others, each user ordering the latter for himself

        public List<PageDto> DbReadPages()
        {
            using var sql = _infr.CreateOikSqlConnection();
            sql.Open();
            // For the user's own pages orderix comes from oik_page. For another user's public page
            // it comes from this user's oik_page_order row, or 0 without one. For example, a page
            // with orderix 3 that user 5 ordered as 7 reads 7 for user 5. ismy tells the two cases
            // apart.
            return sql.DbConnection.Query<PageDto>(
                @"SELECT p.id, p.name, p.ownerid,
                         CASE WHEN p.ownerid = @UserId THEN p.orderix ELSE coalesce(o.orderix, 0) END AS orderix,
                         p.ispublic, p.contentinfo, p.xmlcontent::text AS xmlcontent, p.ownerid = @UserId AS ismy
                  FROM oik_page p
                    LEFT JOIN oik_page_order o ON o.page_id = p.id AND o.userid = @UserId
                  WHERE p.ownerid = @UserId OR p.ispublic",
                new { UserId = _userService.GetUserId() }).ToList();
        }

        public void DbInsertPage(PageDto dto)
        {
            DbExecute(DbValidationAction.Insert, @"INSERT INTO oik_page (id, name, ownerid, orderix, ispublic, contentinfo, xmlcontent)
                                       VALUES (@Id, @Name, @OwnerId, @OrderIx, @IsPublic, @ContentInfo, @XmlContent::xml)", dto);
        }

        public void DbUpdatePageContent(Guid id, string contentInfo, string xmlContent)
        {
            DbExecute(DbValidationAction.Update, "UPDATE oik_page SET contentinfo = @ContentInfo, xmlcontent = @XmlContent::xml WHERE id = @Id",
                new { Id = id, ContentInfo = contentInfo, XmlContent = xmlContent });
        }

        public void DbUpdatePageEditableData(PageDto dto)
        {
            // Changes only the name, order and public flag. Content is written by
            // DbUpdatePageContent.
            DbExecute(DbValidationAction.Update, "UPDATE oik_page SET name = @Name, orderix = @OrderIx, ispublic = @IsPublic WHERE id = @Id", dto);
        }

        public void DbUpdatePageOrderIx(Guid id, int orderIx)
        {
            // Order of the user's own page, stored on the page row itself.
            DbExecute(DbValidationAction.Update, "UPDATE oik_page SET orderix = @OrderIx WHERE id = @Id", new { Id = id, OrderIx = orderIx });
        }

        public void DbUpdateForeignPageOrderIx(Guid id, int orderIx)
        {
            // Order of another user's page, kept per viewer in oik_page_order so the owner's
            // orderix is left unchanged.
            DbExecute(DbValidationAction.InsertOrUpdate, @"INSERT INTO oik_page_order (userid, page_id, orderix) VALUES (@UserId, @Id, @OrderIx)
                                       ON CONFLICT (userid, page_id) DO UPDATE SET orderix = EXCLUDED.orderix",
                new { UserId = _userService.GetUserId(), Id = id, OrderIx = orderIx });
        }

        public void DbDeletePage(Guid id)
        {
            // Both statements go in one command text. The per-user order rows are removed before
            // the page itself.
            DbExecute(DbValidationAction.Delete, "DELETE FROM oik_page_order WHERE page_id = @Id; DELETE FROM oik_page WHERE id = @Id", new { Id = id });
        }

        // The CIM model the tree browsers and the dialogs show (oik_cim_*)

        public async Task<CimModelSnapshot> DbReadCimModel()
        {
            // Runs five queries one after another on one connection, then hands the flat lists to
            // CimModelSnapshot.Build.
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // Substations come back sorted by name, with scheme_id exposed as the home scheme id.
            var substations = (await sql.DbConnection.QueryAsync<CimSubstationNodeDto>(
                "SELECT id, name, scheme_id AS homeschemeid FROM oik_cim_substation ORDER BY name")).ToList();
            // Bays are the equipment rows of class Bay, with their name delivered as nkey.
            var bays = (await sql.DbConnection.QueryAsync<CimBayNodeDto>(
                "SELECT id, substation_id AS zsubid, basevoltage_id AS basevoltageid, name AS nkey FROM oik_cim_equipment WHERE class_id = @Bay",
                new { Bay = (int)CimClassId.Bay })).ToList();
            var voltageLevels = (await sql.DbConnection.QueryAsync<CimVoltageLevelNodeDto>(
                "SELECT id, modus_key AS moduskey, voltage_in_volts AS voltageinvolts FROM oik_cim_basevoltage")).ToList();
            // Equipment is every conducting class and the transformer windings, not the containers
            // nor the topology objects; its container is its bay.
            var equipment = (await sql.DbConnection.QueryAsync<CimEquipmentNodeDto>(
                @"SELECT id, class_id AS classid, name, substation_id AS zsubid, basevoltage_id AS basevoltageid,
                         container_id AS bayid, scheme_item_type AS schemeitemtype
                  FROM oik_cim_equipment
                  WHERE class_id >= @FirstEquipmentClass OR class_id IN (@Line, @CouplingDevice, @TransformerWinding)",
                new
                {
                    FirstEquipmentClass = (int)CimClassId.CimBreaker,
                    Line = (int)CimClassId.Line,
                    CouplingDevice = (int)CimClassId.CouplingDevice,
                    TransformerWinding = (int)CimClassId.TransformerWinding,
                })).ToList();
            // A winding stands at the voltages of its terminals.
            var windingVoltages = (await sql.DbConnection.QueryAsync<(Guid WindingId, Guid VoltageId)>(
                @"SELECT t.equipment_id, t.basevoltage_id
                  FROM oik_cim_terminal t JOIN oik_cim_equipment e ON e.id = t.equipment_id
                  WHERE e.class_id = @TransformerWinding AND t.basevoltage_id IS NOT NULL",
                new { TransformerWinding = (int)CimClassId.TransformerWinding }))
                .GroupBy(row => row.WindingId)
                .ToDictionary(group => group.Key, group => (IReadOnlyCollection<Guid>)group.Select(row => row.VoltageId).ToList());
            // The equipment filter compares class ids numerically: it keeps classes at or above
            // CimBreaker plus three listed classes, so it depends on the numbering of CimClassId.
            // In the winding map, a winding whose terminals sit at V1 and V2 maps to [V1, V2], and
            // a winding with no terminal voltage is absent.
            return CimModelSnapshot.Build(substations, bays, voltageLevels, equipment, windingVoltages);
        }

        #endregion
    }
}
