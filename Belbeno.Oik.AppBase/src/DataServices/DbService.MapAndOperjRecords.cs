/*
 * Data access for map settings, map placemarks and the operations journal (audit entries,
 * templates, parameters, parameter enumerations and records). Nearly every method follows one
 * pattern. It calls ValidateAndThrow with the kind of action, opens a connection from _infr, and
 * runs a single parameterized SQL statement through Dapper, which binds DTO property names to the
 * @ placeholders. The connection is disposed when the method returns. Map layers are the
 * exception: they come from a JSON file in the user directory, not from the database. Each
 * database method opens its own connection, so the methods share no connection state and need no
 * calling order.
 */
using Dapper;
using Belbeno.Oik.Tm.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppBaseNs.InfrastructureNs;
using Npgsql;

namespace AppBaseNs.DataServices
{
    public partial class DbService
    {
        /// <summary>
        /// The UPDATE has no WHERE clause, so the same center and zoom are written into every row
        /// of oik_map_v2. Dapper reads CenterLatitude, CenterLongitude and Zoom from the properties
        /// of map with those names.
        /// </summary>
        public async Task SetMapInfo(MapV2Dto map)
        {
            // The check runs before the connection is created, so when it throws, no connection is
            // opened.
            ValidateAndThrow(DbValidationAction.Update);
            // The using declaration disposes the connection when the method returns, including
            // when the statement throws.
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText =
                @"UPDATE oik_map_v2
                            SET center_latitude = @CenterLatitude, center_longitude = @CenterLongitude, zoom = @Zoom";

            // ExecuteAsync returns the number of affected rows, which is discarded here, so
            // callers cannot tell whether any row existed.
            await sql.DbConnection.ExecuteAsync(commandText, map);
        }

        /// <summary>
        /// Layers are read from mapLayers.json in the user directory rather than from the database,
        /// and no validation check runs first.
        /// </summary>
        public async Task<IReadOnlyCollection<MapLayerDto>> GetMapLayers()
        {
            string filePath = Path.Combine(_infr.UserDirPath, "mapLayers.json");
            if (!File.Exists(filePath))
            {
                // A missing file gives an empty collection rather than null, so callers can
                // enumerate the result without a null check.
                return System.Array.Empty<MapLayerDto>();
            }
            
            // The whole file is read into memory and must hold a JSON array of layer objects;
            // malformed content makes JsonConvert throw.
            return JsonConvert.DeserializeObject<List<MapLayerDto>>(File.ReadAllText(filePath));
        }

        /// <summary>
        /// feature::text turns the json column into text so that it maps onto the string Feature
        /// property; id maps onto Id by name.
        /// </summary>
        public async Task<IEnumerable<MapPlacemarkDto>> GetMapPlacemarks()
        {
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText =
                @"SELECT id, feature::text
                            FROM oik_map_v2_placemarks";

            // Dapper buffers the rows by default, so the result is complete before the using
            // declaration closes the connection.
            return await sql.DbConnection.QueryAsync<MapPlacemarkDto>(commandText);
        }

        /// <summary>
        /// Runs the same placemark query as GetMapPlacemarks, but over an NpgsqlConnection built
        /// from an inline connection string instead of the _infr factory.
        /// </summary>
        public async Task<IEnumerable<MapPlacemarkDto>> GetMapPlacemarksLocalTest()
        {
            ValidateAndThrow(DbValidationAction.Select);

            string connectionString = "Host=127.0.0.1;Port=5432;Database=oikdb;Timeout=10;Username=postgres";
            using var sql = new NpgsqlConnection(connectionString);
            await sql.OpenAsync();
            const string commandText =
                @"SELECT id, feature::text
                            FROM oik_map_v2_placemarks";

            // Dapper's QueryAsync is an extension on the connection itself, so it is called on the
            // NpgsqlConnection directly with no DbConnection wrapper.
            return await sql.QueryAsync<MapPlacemarkDto>(commandText);
        }

        /// <summary>
        /// Reads placemarks with a hand-written data-reader loop instead of Dapper mapping, over a
        /// connection built from an inline connection string.
        /// </summary>
        public async Task<IEnumerable<MapPlacemarkDto>> GetMapPlacemarksLocalPerformantTest()
        {
            ValidateAndThrow(DbValidationAction.Select);

            var result = new List<MapPlacemarkDto>();
            string connectionString = "Host=127.0.0.1;Port=5432;Database=oikdb;Timeout=10;Username=postgres";
            using (var sql = new NpgsqlConnection(connectionString))
            {
                await sql.OpenAsync();

                using (var command = sql.CreateCommand())
                {
                    command.CommandText = "SELECT id, feature::text FROM oik_map_v2_placemarks";
                    // With SequentialAccess, columns must be read in ordinal order. Moving the
                    // column-1 reads ahead of GetGuid(0) would make the provider throw.
                    using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess))
                    {
                        while (await reader.ReadAsync())
                        {
                            // Column 0 must be non-null, because GetGuid throws on DBNull. A NULL
                            // feature is kept as a null Feature rather than an empty string.
                            result.Add(new MapPlacemarkDto
                            {
                                Id = reader.GetGuid(0),
                                Feature = reader.IsDBNull(1) ? null : reader.GetString(1)
                            });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same reader loop as GetMapPlacemarksLocalPerformantTest, but gets its
        /// connection and command from the wrapper returned by _infr.CreateOikSqlConnection.
        /// </summary>
        public async Task<IEnumerable<MapPlacemarkDto>> GetMapPlacemarksPerformantTest()
        {
            ValidateAndThrow(DbValidationAction.Select);

            var result = new List<MapPlacemarkDto>();
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                using (var command = sql.CreateCommand())
                {
                    command.CommandText = "SELECT id, feature::text FROM oik_map_v2_placemarks";
                    // The reads inside this loop follow column order because SequentialAccess
                    // requires it.
                    using (var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess))
                    {
                        while (await reader.ReadAsync())
                        {
                            result.Add(new MapPlacemarkDto
                            {
                                Id = reader.GetGuid(0),
                                Feature = reader.IsDBNull(1) ? null : reader.GetString(1)
                            });
                        }
                    }
                }
            }

            return result;
        }

        public async Task AddMapPlacemark(MapPlacemarkDto placemark)
        {
            ValidateAndThrow(DbValidationAction.Insert);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText =
                @"INSERT INTO oik_map_v2_placemarks 
                            (id, feature)
                            VALUES
                            (@Id, CAST(@Feature AS json))";

            await sql.DbConnection.ExecuteAsync(commandText, placemark);
        }

        /// <summary>
        /// Upserts by id. If a row with the same id exists, only its feature is replaced.
        /// </summary>
        public async Task<int> AddOrUpdateMapPlacemarks(IReadOnlyCollection<MapPlacemarkDto> placemarks)
        {
            ValidateAndThrow(DbValidationAction.InsertOrUpdate);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText =
                @"INSERT INTO oik_map_v2_placemarks 
                            (id, feature)
                            VALUES
                            (@Id, CAST(@Feature AS json))
                            ON CONFLICT (id) DO UPDATE
                            SET feature = CAST(@Feature AS json)";

            // Given a collection, Dapper runs the statement once per element and sums the affected
            // counts. An empty collection runs nothing and returns 0. No transaction is opened, so
            // rows written before a failing element stay written.
            return await sql.DbConnection.ExecuteAsync(commandText, placemarks);
        }

        /// <summary>
        /// An id with no matching row updates nothing and raises no error. Unquoted Id in the SQL
        /// folds to the id column.
        /// </summary>
        public async Task UpdateMapPlacemark(System.Guid id, string feature)
        {
            ValidateAndThrow(DbValidationAction.Update);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText =
                @"UPDATE oik_map_v2_placemarks
                            SET feature = CAST(@Feature AS json)
                            WHERE Id = @Id";

            // The anonymous object's property names must match @Id and @Feature for Dapper to bind
            // them.
            await sql.DbConnection.ExecuteAsync(commandText, new { Id = id, Feature = feature });
        }

        /// <summary>
        /// Deleting an id that does not exist affects no rows and does not throw.
        /// </summary>
        public async Task DeleteMapPlacemark(System.Guid id)
        {
            ValidateAndThrow(DbValidationAction.Delete);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            
            const string commandText =
                @"DELETE FROM oik_map_v2_placemarks WHERE Id = @Id";
            
            await sql.DbConnection.ExecuteAsync(commandText, new { Id = id });
        }

        /// <summary>
        /// Removes every placemark row. It is guarded by the same Delete validation as the
        /// single-row delete.
        /// </summary>
        public async Task DeleteAllMapPlacemarks()
        {
            ValidateAndThrow(DbValidationAction.Delete);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            
            const string commandText =
                @"DELETE FROM oik_map_v2_placemarks";
            
            // A null parameter object tells Dapper the statement has no parameters.
            await sql.DbConnection.ExecuteAsync(commandText, null);
        }

        /// <summary>
        /// Добавляет запись аудита операций в таблицу oik_operj_audit.
        /// </summary>
        /// <param name="entity">Тип сущности.</param>
        /// <param name="entityId">Идентификатор сущности.</param>
        /// <param name="action">Тип операции.</param>
        /// <param name="changeBefore">Состояние до изменения (сохраняется в формате json).</param>
        /// <param name="changeAfter">Состояние после изменения (сохраняется в формате json).</param>
        /// <param name="comment">Комментарий.</param>
        /// <param name="operatorName">Имя оператора (по умолчанию текущий пользователь).</param>
        public async Task AddOperjAudit(
            OperjAuditEntity entity,
            System.Guid entityId,
            string action,
            object changeBefore = null,
            object changeAfter = null,
            string comment = null,
            string? operatorName = null)
        {
            // Validation runs before the operator-name lookup and before the connection opens.
            ValidateAndThrow(DbValidationAction.Insert);

            // Only null triggers the lookup; an empty string passed by the caller is stored as is.
            if (operatorName == null)
            {
                operatorName = _infr.UserService.GetName();
            }
            
            // created_at comes from the database function oik_systemtime(), not from the client
            // clock. NULL::jsonb stays NULL, so omitted states become SQL NULLs.
            const string commandText = @"
        INSERT INTO oik_operj_audit
            (id, action, entity_type, entity_id, operator, created_at, change_before, change_after, comment)
        VALUES
            (@Id, @Action, @EntityType, @EntityId, @Operator, oik_systemtime(),
             @ChangeBefore::jsonb, @ChangeAfter::jsonb, @Comment)";

            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            
            // Each call generates a new Guid, so repeated identical calls produce separate audit
            // rows.
            await sql.DbConnection.ExecuteAsync(commandText, new
            {
                Id = System.Guid.NewGuid(),
                Action = action,
                EntityType = entity.ToString().ToLowerInvariant(),
                EntityId = entityId,
                Operator = operatorName,
                ChangeBefore = changeBefore == null ? null : JsonConvert.SerializeObject(changeBefore),
                ChangeAfter = changeAfter == null ? null : JsonConvert.SerializeObject(changeAfter),
                Comment = comment
            });
        }

        /// <summary>
        /// Получает записи аудита операций, используя фильтрацию запроса к базе.
        /// </summary>
        /// <param name="entity">Тип сущности, по которой отбираются записи аудита.</param>
        /// <param name="entityId">Id сущности, по которой отбираются записи аудита.</param>
        public async Task<IReadOnlyCollection<OperjAuditDto>> GetOperjAudit(
            OperjAuditEntity? entity = null,
            System.Guid? entityId = null)
        {
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();

            // The WHERE clause is assembled from fixed fragments only. Filter values travel
            // through DynamicParameters, so caller data never enters the SQL text.
            var conditions = new List<string>();
            var p = new DynamicParameters();

            if (entity.HasValue)
            {
                conditions.Add("entity_type = @EntityType");
                // Lowercasing here matches the form AddOperjAudit stores, so the comparison finds
                // the rows.
                p.Add("@EntityType", entity.Value.ToString().ToLowerInvariant());
            }

            if (entityId.HasValue)
            {
                conditions.Add("entity_id = @EntityId");
                p.Add("@EntityId", entityId.Value);
            }

            // With no filters, where is empty and the newest 2000 entries overall are returned.
            // With both filters it reads "WHERE entity_type = @EntityType AND entity_id =
            // @EntityId".
            string where = conditions.Count > 0 ? "WHERE " + string.Join(" AND ", conditions) : string.Empty;

            // LIMIT 2000 caps the result after newest-first ordering, so the oldest matching
            // entries beyond 2000 are never returned.
            string commandText = $@"
        SELECT id, action, entity_type, entity_id, operator, created_at,
               change_before, change_after, comment
        FROM oik_operj_audit
        {where}
        ORDER BY created_at DESC
        LIMIT 2000";

            // ToList materializes the rows into the read-only collection the signature promises.
            return (await sql.DbConnection.QueryAsync<OperjAuditDto>(commandText, p)).ToList();
        }

        // OPERJ templates
        public async Task<IReadOnlyCollection<OperjTemplateDto>> GetOperjTemplates()
        {
            // Returns all templates, active and inactive, in no guaranteed order, because the
            // query has no ORDER BY.
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText =
                @"SELECT id, name, template_text, is_active, color, binding_kind
                              FROM oik_operj_templates";
            return (await sql.DbConnection.QueryAsync<OperjTemplateDto>(commandText)).ToList();
        }

        /// <summary>
        /// The id is supplied from template.Id, so the caller must set it. RETURNING id echoes that
        /// value back as the result.
        /// </summary>
        public async Task<System.Guid> CreateOperjTemplate(OperjTemplateDto template)
        {
            ValidateAndThrow(DbValidationAction.Insert);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = @"
            INSERT INTO oik_operj_templates (id, name, template_text, is_active, color, binding_kind)
            VALUES (@Id, @Name, @TemplateText, @IsActive, @Color, @BindingKind) RETURNING id";
            return await sql.DbConnection.ExecuteScalarAsync<System.Guid>(commandText, template);
        }

        /// <summary>
        /// ExecuteScalarAsync&lt;Guid?&gt; yields null when the WHERE matches no row, so false
        /// means no template has that id.
        /// </summary>
        public async Task<bool> UpdateOperjTemplate(OperjTemplateDto template)
        {
            ValidateAndThrow(DbValidationAction.Update);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = @"
            UPDATE oik_operj_templates
            SET name = @Name,
                template_text = @TemplateText,
                is_active = @IsActive,
                color = @Color,
                binding_kind = @BindingKind
            WHERE id = @Id
            RETURNING id";
            var result = await sql.DbConnection.ExecuteScalarAsync<System.Guid?>(commandText, template);
            return result != null;
        }

        /// <summary>
        /// RETURNING id turns "row existed" into a non-null scalar, which becomes the boolean
        /// result.
        /// </summary>
        public async Task<bool> DeleteOperjTemplate(System.Guid id)
        {
            ValidateAndThrow(DbValidationAction.Delete);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = "DELETE FROM oik_operj_templates WHERE id = @Id RETURNING id";
            var result = await sql.DbConnection.ExecuteScalarAsync<System.Guid?>(commandText, new { Id = id });
            return result != null;
        }

        // OPERJ parameters
        public async Task<IReadOnlyCollection<OperjParameterDto>> GetOperjParameters()
        {
            // Returns all parameters, including inactive ones, in no guaranteed order.
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText =
                @"SELECT id, code, description, data_type, default_value, is_active
                            FROM oik_operj_parameters";
            return (await sql.DbConnection.QueryAsync<OperjParameterDto>(commandText)).ToList();
        }

        /// <summary>
        /// DefaultValue must be JSON text or null. ::jsonb makes PostgreSQL reject invalid JSON,
        /// and the insert then throws.
        /// </summary>
        public async Task<System.Guid> CreateOperjParameter(OperjParameterDto parameter)
        {
            ValidateAndThrow(DbValidationAction.Insert);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = @"
            INSERT INTO oik_operj_parameters (id, code, description, data_type, default_value, is_active)
            VALUES (@Id, @Code, @Description, @DataType, @DefaultValue::jsonb, @IsActive) RETURNING id";
            return await sql.DbConnection.ExecuteScalarAsync<System.Guid>(commandText, parameter);
        }

        /// <summary>
        /// Every listed column is overwritten from parameter, so unset DTO fields become defaults
        /// or NULL. The result is false when the id is unknown.
        /// </summary>
        public async Task<bool> UpdateOperjParameter(OperjParameterDto parameter)
        {
            ValidateAndThrow(DbValidationAction.Update);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = @"
            UPDATE oik_operj_parameters
            SET code = @Code,
                description = @Description,
                data_type = @DataType,
                default_value = @DefaultValue::jsonb,
                is_active = @IsActive
            WHERE id = @Id
            RETURNING id";
            var result = await sql.DbConnection.ExecuteScalarAsync<System.Guid?>(commandText, parameter);
            return result != null;
        }

        /// <summary>
        /// The result is true only if a row with that id was actually removed.
        /// </summary>
        public async Task<bool> DeleteOperjParameter(System.Guid id)
        {
            ValidateAndThrow(DbValidationAction.Delete);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = "DELETE FROM oik_operj_parameters WHERE id = @Id RETURNING id";
            var result = await sql.DbConnection.ExecuteScalarAsync<System.Guid?>(commandText, new { Id = id });
            return result != null;
        }

        /// <summary>
        /// Values come back in order_ix order. An unknown parameterId gives an empty list, not an
        /// error.
        /// </summary>
        public async Task<IReadOnlyCollection<OperjParameterEnumDto>> GetOperjParameterEnums(System.Guid parameterId)
        {
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = @"
            SELECT id, parameter_id, code, label, order_ix
            FROM oik_operj_parameter_enums
            WHERE parameter_id = @ParameterId
            ORDER BY order_ix";
            return (await sql.DbConnection.QueryAsync<OperjParameterEnumDto>(commandText, new { ParameterId = parameterId })).ToList();
        }

        /// <summary>
        /// ParameterId ties the value to its parameter. Id is supplied by the caller and returned
        /// through RETURNING id.
        /// </summary>
        public async Task<System.Guid> AddOperjParameterEnum(OperjParameterEnumDto enumValue)
        {
            ValidateAndThrow(DbValidationAction.Insert);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = @"
            INSERT INTO oik_operj_parameter_enums (id, parameter_id, code, label, order_ix)
            VALUES (@Id, @ParameterId, @Code, @Label, @OrderIx) RETURNING id";
            return await sql.DbConnection.ExecuteScalarAsync<System.Guid>(commandText, enumValue);
        }

        /// <summary>
        /// parameter_id is not in the SET list, so this update cannot move a value to another
        /// parameter.
        /// </summary>
        public async Task<bool> UpdateOperjParameterEnum(OperjParameterEnumDto enumValue)
        {
            ValidateAndThrow(DbValidationAction.Update);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = @"
            UPDATE oik_operj_parameter_enums
            SET code = @Code,
                label = @Label,
                order_ix = @OrderIx
            WHERE id = @Id
            RETURNING id";
            var result = await sql.DbConnection.ExecuteScalarAsync<System.Guid?>(commandText, enumValue);
            return result != null;
        }

        /// <summary>
        /// The result is false when no enumeration value had that id.
        /// </summary>
        public async Task<bool> DeleteOperjParameterEnum(System.Guid id)
        {
            ValidateAndThrow(DbValidationAction.Delete);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = "DELETE FROM oik_operj_parameter_enums WHERE id = @Id RETURNING id";
            var result = await sql.DbConnection.ExecuteScalarAsync<System.Guid?>(commandText, new { Id = id });
            return result != null;
        }

        // OPERJ records
        public async Task<IReadOnlyCollection<OperjRecordDto>> GetOperjRecords(System.DateTime filterStartTime, System.DateTime filterEndTime)
        {
            // BETWEEN includes both ends of the range. Rows with status 3 are left out, and the
            // newest created_time comes first.
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = @"
            SELECT id, template_id, created_time, event_time, completed_time, 
                   operator, equipment_id, substation_id, final_text, parameters_values, status, superseded_by_id
            FROM oik_operj_records
            WHERE created_time BETWEEN @FilterStartTime AND @FilterEndTime
                AND status != 3
            ORDER BY created_time DESC";
            return (await sql.DbConnection.QueryAsync<OperjRecordDto>(commandText, 
                new {FilterStartTime = filterStartTime, FilterEndTime = filterEndTime}))
                .ToList();
        }

        /// <summary>
        /// QueryFirstOrDefaultAsync returns null both when the id is unknown and when the row has
        /// status 3.
        /// </summary>
        public async Task<OperjRecordDto?> GetOperjRecordById(System.Guid id)
        {
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = @"
            SELECT id, template_id, created_time, event_time, completed_time, 
                   operator, equipment_id, substation_id, final_text, parameters_values, status, superseded_by_id
            FROM oik_operj_records
            WHERE id = @Id AND status != 3";
            return await sql.DbConnection.QueryFirstOrDefaultAsync<OperjRecordDto>(commandText, new { Id = id });
        }

        /// <summary>
        /// Sets Status on the caller's own object before inserting, so any status the caller chose
        /// is replaced and the caller sees the change.
        /// </summary>
        public async Task<System.Guid> CreateOperjRecord(OperjRecordDto record)
        {
            ValidateAndThrow(DbValidationAction.Insert);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // Dapper sends the enum as its underlying integer. That is the value the numeric
            // status comparisons in the other record queries test.
            record.Status = OperjRecordStatus.Draft;
            const string commandText = @"
            INSERT INTO oik_operj_records (
                id, template_id, created_time, event_time, completed_time,
                operator, equipment_id, substation_id, final_text, parameters_values, status, superseded_by_id
            ) VALUES (
                @Id, @TemplateId, @CreatedTime, @EventTime, @CompletedTime,
                @Operator, @EquipmentId, @SubstationId, @FinalText, @ParametersValues::jsonb, @Status, @SupersededById
            ) RETURNING id";
            // The returned id is the record's own Id echoed by RETURNING id.
            return await sql.DbConnection.ExecuteScalarAsync<System.Guid>(commandText, record);
        }

        /// <summary>
        /// Only rows whose status is 0 can be edited. status, created_time and superseded_by_id are
        /// left untouched.
        /// </summary>
        public async Task<bool> UpdateOperjRecord(OperjRecordDto record)
        {
            ValidateAndThrow(DbValidationAction.Update);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = @"
            UPDATE oik_operj_records
            SET 
                template_id = @TemplateId,
                event_time = @EventTime,
                completed_time = @CompletedTime,
                operator = @Operator,
                equipment_id = @EquipmentId,
                substation_id = @SubstationId,
                final_text = @FinalText,
                parameters_values = @ParametersValues::jsonb
            WHERE id = @Id AND status = 0
            RETURNING id";
            // A null scalar means either that the id is unknown or that its status is not 0; the
            // boolean cannot tell these apart.
            var result = await sql.DbConnection.ExecuteScalarAsync<System.Guid?>(commandText, record);
            return result != null;
        }

        /// <summary>
        /// The status = 0 condition limits deletion to rows with that status. The method returns
        /// false otherwise, and for unknown ids.
        /// </summary>
        public async Task<bool> DeleteDraftRecord(System.Guid id)
        {
            ValidateAndThrow(DbValidationAction.Delete);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string commandText = "DELETE FROM oik_operj_records WHERE id = @Id AND status = 0 RETURNING id";
            var result = await sql.DbConnection.ExecuteScalarAsync<System.Guid?>(commandText, new { Id = id });
            return result != null;
        }
    }
}
