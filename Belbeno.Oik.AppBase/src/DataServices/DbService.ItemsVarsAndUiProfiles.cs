/*
 * Reads and writes PostgreSQL data for DbService: named items keyed by GUID, binary items keyed by
 * integer id, channel and RTU trees, alert summaries and tails, per-id variables, per-user UI
 * profiles and XML environment content, substation update flags, and a document catalog filtered
 * by the user's read rights. Each method creates its own connection through
 * _infr.CreateOikSqlConnection and disposes it before returning, so calls share no connection or
 * transaction. Each write calls ValidateAndThrow with its action kind before any connection is
 * opened. Some methods use NpgsqlCommand with explicitly typed parameters, and others use Dapper
 * on sql.DbConnection. The UI profile methods also share _infr.NeedCheckUiProfile: the login read,
 * the profile insert and the profile delete each set it.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Dapper;
using Belbeno.Oik;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Npgsql;
using NpgsqlTypes;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belbeno.Oik.Tm.Native;
using OikTmInterfaces = Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.TmServices;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.DataServices
{
    public partial class DbService
    {
        #region DB: view CIM model data

        #region  named items
        /// <summary>
        /// Inserts one row built from the DTO. A null Name or XmlContent is stored as an empty
        /// string, but a null Json1 is stored as SQL NULL, so only json1 can end up NULL through
        /// this path.
        /// </summary>
        public void AddNamedItem(DbNamedItemDto item)
        {
            ValidateAndThrow(DbValidationAction.Insert);

            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (NpgsqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "INSERT INTO oik_itembyguid_withname(id, contenttype, name, locked, " +
                        "xmlcontent, ownerid, orderix, json1) " +
                        "VALUES(@id, @contenttype, @name, @locked, @xmlcontent, @ownerid, @orderix, @json1)";
                    command.Parameters.AddWithValue("id", NpgsqlDbType.Uuid, item.Id);
                    command.Parameters.AddWithValue("contenttype", NpgsqlDbType.Smallint, item.ContentType);
                    command.Parameters.AddWithValue("name", NpgsqlDbType.Text, item.Name ?? "");
                    command.Parameters.AddWithValue("locked", NpgsqlDbType.Boolean, item.IsLocked);
                    command.Parameters.AddWithValue("xmlcontent", NpgsqlDbType.Xml, item.XmlContent ?? "");
                    command.Parameters.AddWithValue("ownerid", NpgsqlDbType.Integer, item.OwnerId);
                    command.Parameters.AddWithValue("orderix", NpgsqlDbType.Integer, item.OrderIx);
                    // The cast to object lets the null-coalescing operator choose DBNull.Value,
                    // because string and DBNull have no common type.
                    command.Parameters.AddWithValue("json1", NpgsqlDbType.Json, (object)item.Json1 ?? DBNull.Value);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes by GUID. If no row matches, ExecuteNonQuery just affects zero rows and the
        /// method returns normally.
        /// </summary>
        public void RemoveNamedItem(Guid id)
        {
            ValidateAndThrow(DbValidationAction.Delete);

            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (NpgsqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "DELETE FROM oik_itembyguid_withname WHERE id=@id";
                    command.Parameters.AddWithValue("id", NpgsqlDbType.Uuid, id);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Only name and orderix are overwritten, and every other column keeps its value. A null
        /// name is written as an empty string, as on insert.
        /// </summary>
        public void UpdateNamedItem(Guid id, string name, int orderIx)
        {
            ValidateAndThrow(DbValidationAction.Update);

            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (NpgsqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "UPDATE oik_itembyguid_withname SET name=@name, orderix=@orderix WHERE id=@id";
                    command.Parameters.AddWithValue("id", NpgsqlDbType.Uuid, id);
                    command.Parameters.AddWithValue("name", NpgsqlDbType.Text, name ?? "");
                    command.Parameters.AddWithValue("orderix", NpgsqlDbType.Integer, orderIx);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Replaces json1 alone. Passing null clears the column to SQL NULL instead of writing an
        /// empty string.
        /// </summary>
        public void UpdateNamedItemJson1(Guid id, string json1)
        {
            ValidateAndThrow(DbValidationAction.Update);

            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (NpgsqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "UPDATE oik_itembyguid_withname SET json1=@json1 WHERE id=@id";
                    command.Parameters.AddWithValue("id", NpgsqlDbType.Uuid, id);
                    command.Parameters.AddWithValue("json1", NpgsqlDbType.Json, (object)json1 ?? DBNull.Value);
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        /// <summary>
        /// Чтение двоичного содержимого по Id из таблицы 'oik_itembynumid'
        /// </summary>
        /// <param name="fileId">Id записи</param>
        public byte[] ReadFile(int fileId)
        {
            // Returns the bin1 bytes of the matching row through GetAllBytes on column 0, or null
            // when no row has this id.
            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (NpgsqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT bin1 FROM oik_itembynumid WHERE id=@id";
                    command.Parameters.AddWithValue("id", NpgsqlDbType.Integer, fileId);
                    using (NpgsqlDataReader rdr = command.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            return rdr.GetAllBytes(0);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Works like ReadFile but also requires contenttype to equal ItemContentIsSound. A row
        /// with this id but another content type therefore yields null, exactly as a missing id
        /// does.
        /// </summary>
        public byte[] ReadSoundFile(int fileId)
        {
            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (NpgsqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT bin1 FROM oik_itembynumid WHERE id=@id AND contenttype=@contenttype";
                    command.Parameters.AddWithValue("id", NpgsqlDbType.Integer, fileId);
                    command.Parameters.AddWithValue("contenttype", NpgsqlDbType.Integer, ItemContentIsSound);
                    using (NpgsqlDataReader rdr = command.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            return rdr.GetAllBytes(0);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Чтение из базы списков КАНАЛОВ и их РТУ одновременно
        /// </summary>
        public async Task<List<CheckNode>> DbReadChannelAndRtuTree(CheckNode rootNode = null)
        {
            // The channel list must exist before RTUs can be attached, because PopulateWithRtus
            // only adds sub-nodes to channels already present in the list it receives.
            List<CheckNode> channels = await GetChNamesListChecker(rootNode);
            await PopulateWithRtus(channels);
            return channels;
        }

        /// <summary>
        /// Заполнение ТОЛЬКО вложенного списка РТУ в списках КАНАЛОВ
        /// </summary>
        public async Task PopulateWithRtus(List<CheckNode> channelList)
        {
            if (channelList == null)
                return;

            // Indexing channels by Id gives one lookup per RTU row. Two channels with the same Id
            // would make ToDictionary throw an ArgumentException.
            var channelDict = channelList.ToDictionary((CheckNode channel) => channel.Id);

            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                // All oik_rtu rows are fetched in one query and matched to channels on the client
                // side.
                await sql.OpenAsync();

                (await sql.DbConnection.QueryAsync<(int ch, int rtu, string name)>("SELECT ch, rtu, name FROM oik_rtu").ConfigureAwait(false))
                    .ForEach(row =>
                    {
                        // RTU rows whose ch is not in the supplied list are skipped, so a partial
                        // channel list receives only its own RTUs.
                        if (channelDict.TryGetValue(row.ch, out CheckNode channel))
                        {
                            channel.AddSubNode(row.rtu, row.name);
                        }
                    });
            }
        }

        /// <summary>
        /// Summarises active alerts with tma &gt; 0 as two flag sets. The query returns one row per
        /// importance, and bool_or is true when any alert of that importance is unacknowledged. For
        /// rows (1, false) and (3, true), active gets the flags for importances 1 and 3, while
        /// unack gets only the flag for 3.
        /// </summary>
        public async Task<EventsDigest> GetActiveAlertsDigest1()
        {
            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                sql.Label = "GetActiveAlertsDigest1";
                // Debug mode on the connection follows the result of JoLog.TestWrite for these
                // arguments.
                sql.IsDebugMode = JoLog.TestWrite(LogEventLevel.Information, 51, 2);

                await sql.OpenAsync().ConfigureAwait(false);
                var ret = await sql.DbConnection.QueryAsync<(short Importance, bool Unack)>(
                    "SELECT importance, bool_or(unack) " +
                    "FROM oik_alerts " +
                    "WHERE active = true AND tma > 0 " +
                    "GROUP BY importance").ConfigureAwait(false);
                TmEventImportances active = TmEventImportances.None;
                TmEventImportances unack = TmEventImportances.None;
                foreach (var row in ret)
                {
                    TmEventImportances importance = TmEvent.ImportanceToFlag(row.Importance);
                    active |= importance;
                    if (row.Unack)
                    {
                        unack |= importance;
                    }
                }
                // The constructor takes the unacknowledged set first and the active set second.
                return new EventsDigest(unack, active);
            }
        }

        /// <summary>
        /// Хвост списка активных неквитированных событий (не более ItemIdForSoundOfEvent0 записей).
        /// При firstIsLast - последние записи в обратном порядке, иначе - в порядке чтения.
        /// </summary>
        public async Task<IList<TmAlert>> GetActiveUnackedAlertsTailList(bool firstIsLast)
        {
            // Fetches every active, unacknowledged alert with tma > 0 and keeps at most
            // ItemIdForSoundOfEvent0 of them from the end of the array. The query has no ORDER BY,
            // so "end" means the order in which the rows arrive.
            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                sql.Label = "GetTailList";
                sql.IsDebugMode = JoLog.TestWrite(LogEventLevel.Information, 51, 3);

                await sql.OpenAsync().ConfigureAwait(false);
                string text = @"SELECT alert_id, importance, on_time, off_time, type_name, name, tm_type, tma, class_id,
                                   value_text, cur_time, cur_value 
                            FROM oik_alerts 
                            WHERE active = true AND unack = true AND tma > 0";
                TmAlertDto[] dtos = (await sql.DbConnection.QueryAsync<TmAlertDto>(text)
                        .ConfigureAwait(false)).ToArray();
                // The capacity is preset to the limit, but the list holds fewer items when fewer
                // rows come back.
                var retList = new List<TmAlert>(ItemIdForSoundOfEvent0);
                if (firstIsLast)
                {
                    // Walks backwards from the last row until the limit is reached or the array
                    // runs out. For five rows and a limit of 3, ix goes 4, 3, 2, so the list holds
                    // dtos[4], dtos[3] and dtos[2] in that order.
                    for (int count = 0, ix = dtos.Length - 1; count < ItemIdForSoundOfEvent0 && ix >= 0; ix--, count++)
                    {
                        retList.Add(TmAlert.CreateFromDto(dtos[ix]));
                    }
                }
                else
                {
                    // The start index is clamped so that short arrays are taken whole. For five
                    // rows and a limit of 3, start is 2 and dtos[2..4] are added in array order;
                    // for two rows, start would be -1, so it becomes 0 and both rows are added.
                    int start = dtos.Length - ItemIdForSoundOfEvent0;
                    if (start < 0)
                    {
                        start = 0;
                    }
                    for (int ix = start; ix < dtos.Length; ix++)
                    {
                        retList.Add(TmAlert.CreateFromDto(dtos[ix]));
                    }
                }

                return retList;
            }
        }

        #endregion

        #region DB: UI evironment data


        #region RADIX variables view table

        /// <summary>
        /// Records one switching event for the object. The time comes from oik_systemtime() on the
        /// database server, not from the client clock.
        /// </summary>
        public async Task AddBreakerSwitch(Tob tob, float switchingCurrentPercent)
        {
            ValidateAndThrow(DbValidationAction.Insert);

            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                string text = @"INSERT INTO oik_breaker_switches
                            (tob_scheme, tob_type, tob_object, switching_current_percent, time)
                            VALUES
                            (@TobScheme, @TobType, @TobObject, @SwitchingCurrentPercent, oik_systemtime())";

                // Scheme and Object are cast to int so Dapper binds them as integers. Type is
                // passed as it is.
                var parameters = new { TobScheme = (int)tob.Scheme, TobType = tob.Type, TobObject = (int)tob.Object, SwitchingCurrentPercent = switchingCurrentPercent };

                await sql.DbConnection.ExecuteAsync(text, parameters);
            }
        }

        /// <summary>
        /// Чтение времени, записанного в переменной таблицы oik_vars
        /// </summary>
        public async Task<DateTime?> ReadVarTimestamp1(int varId)
        {
            // Yields null when no oik_vars row has this id or when its timestamp1 is NULL.
            return await ReadVarOrNull<DateTime>(varId, "timestamp1");
        }

        public async Task<int> ReadVarInteger1(int varId, int defaultValue)
        {
            // Returns defaultValue when the row is missing or integer1 is NULL.
            return await ReadVar<int>(varId, "integer1", defaultValue);
        }

        /// <summary>
        /// columnName is placed into the SQL text, so it must name a column of oik_vars. Reading
        /// the value as TValue? turns both a missing row and a NULL column into null, which
        /// GetValueOrDefault then replaces with defaultValue. Dapper's QuerySingleOrDefault throws
        /// if more than one row matches.
        /// </summary>
        public async Task<TValue> ReadVar<TValue>(int varId, string columnName, TValue defaultValue = default(TValue))
            where TValue : struct
        {
            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                await connection.OpenAsync();
                return (await connection.DbConnection.QuerySingleOrDefaultAsync<TValue?>($"SELECT {columnName} FROM oik_vars WHERE id={varId}"))
                    .GetValueOrDefault(defaultValue);
            }
        }

        /// <summary>
        /// Uses the same query as ReadVar but passes null through to the caller instead of
        /// substituting a default.
        /// </summary>
        public async Task<TValue?> ReadVarOrNull<TValue>(int varId, string columnName)
            where TValue : struct
        {
            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                await connection.OpenAsync();
                return await connection.DbConnection.QuerySingleOrDefaultAsync<TValue?>($"SELECT {columnName} FROM oik_vars WHERE id={varId}");
            }
        }

        /// <summary>
        /// Uses the non-generic Dapper overload, so TValue may also be a reference type, and a
        /// missing row yields null for it. For a non-nullable value type, the row and value must
        /// exist, because the cast cannot unbox null.
        /// </summary>
        public async Task<TValue> ReadVarOrDefault<TValue>(int varId, string columnName)
        {
            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                await connection.OpenAsync();
                return (TValue)await connection.DbConnection.QuerySingleOrDefaultAsync(
                        typeof(TValue), $"SELECT {columnName} FROM oik_vars WHERE id={varId}");
            }
        }

        /// <summary>
        /// Сохранение времени в переменной таблицы oik_vars
        /// </summary>
        public async Task DbUpdateVarTimestamp1(int varId, DateTime dt)
        {
            // Updates the row if it exists and inserts it otherwise. The insert sets only id and
            // timestamp1, so the other columns of a new row take the table's defaults.
            ValidateAndThrow(DbValidationAction.InsertOrUpdate);

            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                await connection.OpenAsync();
                using (NpgsqlCommand command = connection.CreateCommand())
                {
                    bool exists = Exists(command, $"FROM oik_vars WHERE id={varId}");
                    command.CommandText = exists ?
                        "UPDATE oik_vars SET timestamp1=@timestamp1 WHERE id=@id" :
                        "INSERT INTO oik_vars(id, timestamp1) VALUES(@id, @timestamp1)";
                    command.Parameters.AddWithValue("id", NpgsqlDbType.Integer, varId);
                    command.Parameters.AddWithValue("timestamp1", NpgsqlDbType.Timestamp, dt);
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region app config initial data

        // The 1st time check of the profiles existence
        // to determine the state of first login into the profiles defined in app.config only.
        public bool UserHasAnyUiProfile(int userId)
        {
            // Returns true as soon as at least one oik_uiprofile row has this userid.
            return Exists($"FROM oik_uiprofile WHERE userid={userId}");
        }

        /// <summary>
        /// Чтение строки xml-описания конфигурации пользователя, для инициализации
        /// Если ее не нашли -см. xmlContent = null;
        /// </summary>
        public void DbReadUiProfileForLogin(out string xmlContent)
        {
            // Setting null before the login check makes the not-logged-in return hand back null.
            // Later queries overwrite the value, and the last one reached decides the result,
            // which may be an empty string stored in the database.
            xmlContent = null;

            if (!_infr.LoginInfo.IsLoginDone)
            {
                return;
            }


            // The flag is true for every AfterLoginPolicy except UseDefaultProfile. When it is
            // true, oik_user content is tried before the UI profiles; otherwise it is tried only
            // after both profile queries fail.
            bool isDefaultProfilePolicy = _infr.DataContext.GetUserSettings().AfterLoginPolicy != 
                AfterLoginPolicy.UseDefaultProfile;
            // Cleared here and set back to true only when neither profile query finds content.
            _infr.NeedCheckUiProfile = false;

            int userId = _userService.GetUserId();
            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                sql.Open();
                if (isDefaultProfilePolicy)
                {
                    // Descending order puts the user's own row before the shared row with userid
                    // -1. For user 7, both rows 7 and -1 match, and row 7 is returned; without a
                    // row 7, the -1 row is used.
                    xmlContent = sql.DbConnection.QueryFirstOrDefault<string>(
                        "SELECT xmlcontent FROM oik_user WHERE userid=@UserId OR userid=-1 ORDER BY userid DESC",
                        new { UserId = userId });
                    if (!string.IsNullOrEmpty(xmlContent))
                    {
                        return;
                    }
                }


                // The user's profile marked isdefault is preferred over any other profile.
                xmlContent = sql.DbConnection.QueryFirstOrDefault<string>(
                        "SELECT xml1 FROM oik_uiprofile WHERE userid=@UserId AND isdefault=true", new { UserId = userId });
                if (!string.IsNullOrEmpty(xmlContent))
                    return;

                // Falls back to any profile of the user. The query has no ORDER BY, so when
                // several exist it does not fix which one is returned.
                xmlContent = sql.DbConnection.QueryFirstOrDefault<string>(
                        "SELECT xml1 FROM oik_uiprofile WHERE userid=@UserId", new { UserId = userId });
                if (!string.IsNullOrEmpty(xmlContent))
                    return;

                // Reached only when both profile queries returned null or empty, so the flag is
                // raised.
                _infr.NeedCheckUiProfile = true;;
                // Under this policy oik_user was already tried first and gave nothing, so
                // xmlContent keeps that null or empty result.
                if (isDefaultProfilePolicy) return;


                // Under UseDefaultProfile, the user's or shared oik_user content is read only
                // after no profile is found. The flag stays raised even if this query finds
                // content.
                xmlContent = sql.DbConnection.QueryFirstOrDefault<string>(
                        "SELECT xmlcontent FROM oik_user WHERE userid=@UserId OR userid=-1 ORDER BY userid DESC", new { UserId = userId });
            }
        }

        /// <summary>
        /// Returns all profiles of the current user, sorted by name. Dapper maps the SELECT *
        /// columns onto UiProfileDto properties by name.
        /// </summary>
        public async Task<UiProfileDto[]> DbReadUiProfilesAsync()
        {
            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync().ConfigureAwait(false);

                string text = "SELECT * FROM oik_uiprofile WHERE userid=@UserId ORDER BY name";
                return (await sql.DbConnection.QueryAsync<UiProfileDto>(text, new { UserId = _userService.GetUserId() })
                    .ConfigureAwait(false)).ToArray();
            }
        }

        /// <summary>
        /// Synchronous counterpart of DbReadUiProfilesAsync, running the same query.
        /// </summary>
        public UiProfileDto[] DbReadUiProfiles()
        {
            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                sql.Open();

                string text = "SELECT * FROM oik_uiprofile WHERE userid=@UserId ORDER BY name";
                return sql.DbConnection.Query<UiProfileDto>(text, new { UserId = _userService.GetUserId() }).ToArray();
            }
        }

        /// <summary>
        /// Returns null when the id does not exist or belongs to another user, because the query
        /// also filters on userid.
        /// </summary>
        public async Task<UiProfileDto> DbReadUiProfileAsync(int id)
        {
            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync().ConfigureAwait(false);

                string text = "SELECT * FROM oik_uiprofile WHERE userid=@UserId AND id=@Id";
                return await sql.DbConnection.QueryFirstOrDefaultAsync<UiProfileDto>(text, new { Id = id, UserId = _userService.GetUserId() })
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Does nothing before login. Otherwise it stores xmlContent in oik_user for the current
        /// user, updating an existing row or inserting a new one whose autoinfo is the user's name.
        /// </summary>
        public void DbUpdateEnvironmentDataXxxxxxx(string xmlContent)
        {
            if (!_infr.LoginInfo.IsLoginDone)
            {
                return;
            }

            ValidateAndThrow(DbValidationAction.InsertOrUpdate);

            int userId = _userService.GetUserId();

            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (NpgsqlCommand command = connection.CreateCommand())
                {
                    bool exists = Exists(command, $"FROM oik_user WHERE userid={userId}");
                    command.CommandText = exists ?
                        "UPDATE oik_user SET xmlcontent=@xmlcontent WHERE userid=@userid" :
                        "INSERT INTO oik_user(userid,autoinfo, xmlcontent) VALUES(@userid,@info, @xmlcontent)";
                    command.Parameters.AddWithValue("userid", NpgsqlDbType.Integer, userId);
                    command.Parameters.AddWithValue("info", NpgsqlDbType.Text, _userService.GetName());
                    command.Parameters.AddWithValue("xmlcontent", NpgsqlDbType.Xml, xmlContent);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Changes the DTO it is given: UserId is filled with the current user when it is not
        /// positive, and Id receives the final id at the end. When the id is not positive, it
        /// becomes MAX(id) + 1; for existing ids 1, 4 and 9, the new id is 10.
        /// </summary>
        public void DbInsertUiProfile(UiProfileDto dto)
        {
            ValidateAndThrow(DbValidationAction.InsertOrUpdate);
            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                sql.Open();

                if (dto.UserId <= 0)
                {
                    dto.UserId = _infr.UserService.GetUserId();
                }

                int id = dto.Id;
                if (id <= 0)
                {
                    id = sql.DbConnection.ExecuteScalar<int>("SELECT MAX(id) FROM oik_uiprofile") + 1;
                }

                // The integer id is written into the statement text, and the other values are
                // bound from DTO properties by name. The ::xml cast turns the Xml1 string into an
                // xml value.
                object ret = sql.DbConnection.ExecuteScalar<UiProfileDto>(
                            @"INSERT 
                            INTO oik_uiprofile(id, userid, name, isdefault, xml1) 
                            VALUES(" + id + ", @Userid, @Name, @IsDefault, @Xml1::xml)", dto);
                // A new default profile clears isdefault on the user's other profiles. The new row
                // is then the default that DbReadUiProfileForLogin picks first.
                if (dto.IsDefault)
                {
                    ret = sql.DbConnection.ExecuteScalar<UiProfileDto>(
                        "UPDATE oik_uiprofile SET isdefault=false WHERE userid=@Userid AND id<>"
                        + id + @" AND isdefault=true", dto);
                }

                // Id is written back only after the insert, and any default reset, has run without
                // throwing. This lets the caller see the id that was chosen.
                dto.Id = id;
            }
            // A profile now exists, so the login logic no longer needs to check for one.
            _infr.NeedCheckUiProfile = false;

        }

        /// <summary>
        /// Returns true when the current user has no profile with this name, ignoring case, because
        /// both sides are upper-cased. For example, "Main" is refused if "MAIN" already exists. A
        /// null or empty name always returns false.
        /// </summary>
        public bool TestDbInsertUiProfile(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                sql.Open();
                return !sql.DbConnection.ExecuteScalar<bool>(
                    "SELECT EXISTS(SELECT 1 FROM oik_uiprofile WHERE userid=@UserId AND upper(name)=@Name)",
                    new { UserId = _infr.UserService.GetUserId(), Name = name.ToUpper() });
            }
        }

        /// <summary>
        /// Matches only on Id, with no userid condition. Setting IsDefault here does not clear the
        /// flag on the user's other profiles, unlike DbInsertUiProfile.
        /// </summary>
        public void DbUpdateUiProfileEditableData(UiProfileDto dto)
        {
            ValidateAndThrow(DbValidationAction.Update);
            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                sql.Open();

                sql.DbConnection.ExecuteScalar<UiProfileDto>(
                        @"UPDATE oik_uiprofile SET 
            name=@Name, isdefault=@IsDefault
            WHERE id=@Id", dto);
            }
        }


        /// <summary>
        /// Changes isdefault on the one profile with this id, and other profiles keep their flags.
        /// </summary>
        public void DbUpdateUiProfile(int id, bool isDefault)
        {
            ValidateAndThrow(DbValidationAction.Update);

            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (NpgsqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "UPDATE oik_uiprofile SET isdefault=@isdefault WHERE id=@id";
                    command.Parameters.AddWithValue("id", NpgsqlDbType.Integer, id);
                    command.Parameters.AddWithValue("isdefault", NpgsqlDbType.Boolean, isDefault);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes by id. A missing id affects zero rows.
        /// </summary>
        public void DbDeleteUiProfile(int id)
        {
            ValidateAndThrow(DbValidationAction.Delete);
            using (IOikSqlConnection connection = _infr.CreateOikSqlConnection())
            {
                connection.Open();
                using (NpgsqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = $"DELETE FROM oik_uiprofile WHERE id={id}";
                    command.ExecuteNonQuery();
                }
            }

            // Set after every delete, whether or not the user still has other profiles.
            _infr.NeedCheckUiProfile = true;
        }

        #endregion

        #region Substation model - SCHEME SATUS - needUpdate flag view

        /// <summary>
        /// Установка флага необходимости обновления модели подстанции для схемы.
        /// </summary>
        public async Task UpdateCimSubstationFlag(int schemeId)
        {
            // Marks every oik_cim_substation row of the scheme for a model update; if no row
            // matches, nothing changes.
            ValidateAndThrow(DbValidationAction.Update);

            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();
                await sql.DbConnection.ExecuteAsync($"UPDATE oik_cim_substation SET model_need_update=true WHERE scheme_id={schemeId}");
            }
        }

        #endregion

        #region Documents

        /// <summary>
        /// Lists documents with doc_type above 0, excluding CimSchemeDeprecated. The LEFT JOIN
        /// keeps documents that have no tags, with tags as NULL, and tags are aggregated in sorted
        /// order. A row is visible under CanReadAll; under the collective right when it has neither
        /// user nor group; under the group right when its group matches; and always when user_id is
        /// the caller's. A user with no rights therefore sees only their own documents.
        /// </summary>
        public async Task<IReadOnlyCollection<DocumentDto>> GetDocumentsCatalog()
        {
            using (IOikSqlConnection sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                string text = @"SELECT id, doc_type, name, user_id, group_id, t.tags
                            FROM oik_doc
                              LEFT JOIN (
                                  SELECT doc_id, array_agg(tag ORDER BY tag) AS tags
                                  FROM oik_doc_tags
                                  GROUP BY (doc_id)
                              ) t ON id = t.doc_id
                            WHERE (doc_type > 0) AND (doc_type <> @CimSchemeDeprecated) AND
                                  ((@CanReadAll) OR 
                                  (@CanReadCollective AND user_id IS NULL AND group_id IS NULL) OR
                                  (@CanReadGroup AND group_id = @GroupId) OR
                                  (user_id = @UserId))
                            ORDER BY name";

                // The user id, group id and rights are read from _userService once per call and
                // bound as parameters.
                var parameters = new
                {
                    UserId = _userService.GetUserId(),
                    GroupId = _userService.GetGroupId(),
                    CanReadAll = _userService.CanReadAllDocuments(),
                    CanReadCollective = _userService.CanReadCollectiveDocuments(),
                    CanReadGroup = _userService.CanReadGroupDocuments(),
                    CimSchemeDeprecated = DocumentType.CimSchemeDeprecated
                };

                // ToList materialises the rows before the connection is disposed.
                return (await sql.DbConnection.QueryAsync<DocumentDto>(text, parameters)).ToList();
            }
        }

        #endregion

        #endregion
    }
}
