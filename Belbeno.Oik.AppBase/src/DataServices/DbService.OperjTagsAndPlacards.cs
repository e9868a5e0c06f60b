/*
 * Data access for operational journal records, their comments and tags, and for placards,
 * permitted portable grounds, placard types and the placard action log, all read and written in
 * PostgreSQL through Npgsql and Dapper. Each method opens its own connection from _infr, runs its
 * SQL, and disposes the connection on return, so calls share no connection or transaction state
 * and can be made in any order. Most methods first call ValidateAndThrow with the kind of access
 * they perform. SupersedeRecord is the one multi-statement operation and runs inside a single
 * transaction. Timestamps that the database fills in come from oik_systemtime() on the server, not
 * from the client clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using Dapper;
using AppBaseNs.DataPresentation;
using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using Newtonsoft.Json;
using Serilog;
using AppBaseNs.Interfaces;

namespace AppBaseNs.DataServices
{
    public partial class DbService
    {
        /// <summary>
        /// Moves a record from status 0 to status 1 and stamps completed_time. Because the WHERE
        /// clause requires status 0, a second commit of the same id, or an unknown id, matches no
        /// row. RETURNING then yields nothing, ExecuteScalar gives null, and the method returns
        /// false.
        /// </summary>
        public async Task<bool> CommitRecord(Guid id)
        {
            // The validation runs before a connection is created, so if it throws, no database
            // work is done.
            ValidateAndThrow(DbValidationAction.Update);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            var query = @"
            UPDATE oik_operj_records
            SET status = 1,
                completed_time = oik_systemtime()
            WHERE id = @Id AND status = 0
            RETURNING id";
            var result = await sql.DbConnection.ExecuteScalarAsync<Guid?>(query, new { Id = id });
            return result.HasValue;
        }

        /// <summary>
        /// Replaces a completed record with a new draft and links the old record to it. Returns
        /// (false, null) when the old record is missing or not completed, and (true, new id) on
        /// success.
        /// </summary>
        public async Task<(bool Success, Guid? NewRecordId)> SupersedeRecord(Guid oldId, OperjRecordDto newRecord)
        {
            ValidateAndThrow(DbValidationAction.InsertOrUpdate);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();

            // The check, insert and update must succeed or fail together. Otherwise a new draft
            // could exist while the old record stays unlinked, or the reverse.
            using var transaction = sql.DbConnection.BeginTransaction();
            try
            {
                // FOR UPDATE locks the old row until commit or rollback, so two concurrent
                // supersede calls on the same id cannot both pass the status check.
                const string checkQuery = "SELECT status FROM oik_operj_records WHERE id = @Id FOR UPDATE";
                // A missing row gives null, which never equals the Completed value, so an unknown
                // id takes the rejection path.
                var oldStatus = await sql.DbConnection.QueryFirstOrDefaultAsync<int?>(checkQuery, new { Id = oldId }, transaction);

                if (oldStatus != (int)OperjRecordStatus.Completed)
                {
                    transaction.Rollback();
                    return (false, null);
                }

                // This mutates the caller's object: whatever status and link it carried are
                // overwritten before it is used as the insert parameters.
                newRecord.Status = OperjRecordStatus.Draft;
                newRecord.SupersededById = null;

                // ParametersValues is cast to jsonb in SQL, so it must hold JSON text. Id comes
                // from the caller's DTO, and RETURNING id echoes that same value.
                const string insertQuery = @"
            INSERT INTO oik_operj_records (
                id, template_id, created_time, event_time, completed_time,
                operator, equipment_id, substation_id, final_text, parameters_values, status, superseded_by_id
            ) VALUES (
                @Id, @TemplateId, @CreatedTime, @EventTime, @CompletedTime,
                @Operator, @EquipmentId, @SubstationId, @FinalText, @ParametersValues::jsonb, @Status, @SupersededById
            ) RETURNING id";

                var newId = await sql.DbConnection.ExecuteScalarAsync<Guid>(insertQuery, newRecord, transaction);

                // The old row gets status 2 and points at the new row's id, which forms a forward
                // chain from each superseded record to its replacement.
                const string updateQuery = "UPDATE oik_operj_records SET status = 2, superseded_by_id = @NewId WHERE id = @OldId";
                await sql.DbConnection.ExecuteAsync(updateQuery, new { OldId = oldId, NewId = newId }, transaction);

                transaction.Commit();
                return (true, newId);
            }
            catch
            {
                // Any failure in the three statements undoes all of them, and the exception still
                // reaches the caller.
                transaction.Rollback();
                throw;
            }
        }
        
        /// <summary>
        /// A null or empty id list returns an empty list without opening a connection, so callers
        /// need not guard against it.
        /// </summary>
        public async Task<IReadOnlyCollection<OperjRecordCommentDto>> GetOperjSelectedRecordsComments(List<Guid> recordIds)
        {
            ValidateAndThrow(DbValidationAction.Select);
            if (recordIds == null || recordIds.Count == 0)
                return new List<OperjRecordCommentDto>();

            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();

            // Comments for all requested records come back in one list, newest first, interleaved
            // across records rather than grouped by record.
            const string query =
                @"SELECT id, record_id, comment_text, operator, created_at
                            FROM oik_operj_record_comments
                            WHERE record_id = ANY(@RecordIds)
                            ORDER BY created_at DESC";
            // The list is passed as a Guid array so that Npgsql sends it as a PostgreSQL array,
            // which ANY() compares each record_id against.
            var result = await sql.DbConnection.QueryAsync<OperjRecordCommentDto>(query, new { RecordIds = recordIds.ToArray() });
            return result.ToList();
        }

        /// <summary>
        /// The id is generated on the client and created_at on the server. The returned value is
        /// the id echoed back by RETURNING.
        /// </summary>
        public async Task<Guid> AddOperjComment(Guid recordId, string commentText, string operatorName)
        {
            ValidateAndThrow(DbValidationAction.Insert);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();

            const string query = @"
            INSERT INTO oik_operj_record_comments 
            (id, record_id, comment_text, operator, created_at)
            VALUES (@Id, @RecordId, @CommentText, @Operator, oik_systemtime()) RETURNING id";

            var newId = await sql.DbConnection.ExecuteScalarAsync<Guid>(query, new
            {
                Id = Guid.NewGuid(),
                RecordId = recordId,
                CommentText = commentText,
                Operator = operatorName
            });
            return newId;
        }

        /// <summary>
        /// With onlyActive true, only tags with is_active set are returned. With false, the first
        /// OR branch is true for every row, so inactive tags are included too. Both cases are
        /// sorted by order_ix.
        /// </summary>
        public async Task<IReadOnlyCollection<OperjTagDto>> GetOperjTags(bool onlyActive = true)
        {
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();

            const string query = @"
            SELECT id, name, order_ix, is_active
            FROM oik_operj_tags
            WHERE (@OnlyActive = FALSE OR is_active = TRUE)
            ORDER BY order_ix";

            return (await sql.DbConnection.QueryAsync<OperjTagDto>(query, new { OnlyActive = onlyActive })).ToList();
        }

        /// <summary>
        /// The tag's Id comes from the caller, not the database. The method returns that id as
        /// echoed by RETURNING.
        /// </summary>
        public async Task<Guid> CreateOperjTag(OperjTagDto tag)
        {
            ValidateAndThrow(DbValidationAction.Insert);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = @"
            INSERT INTO oik_operj_tags (id, name, order_ix, is_active)
            VALUES (@Id, @Name, @OrderIx, @IsActive)
            RETURNING id";
            return await sql.DbConnection.ExecuteScalarAsync<Guid>(query, tag);
        }

        /// <summary>
        /// Overwrites name, order and active flag of the tag with the same Id. Returns false when
        /// no row has that Id.
        /// </summary>
        public async Task<bool> UpdateOperjTag(OperjTagDto tag)
        {
            ValidateAndThrow(DbValidationAction.Update);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = @"
            UPDATE oik_operj_tags
            SET name = @Name,
                order_ix = @OrderIx,
                is_active = @IsActive
            WHERE id = @Id
            RETURNING id";
            var result = await sql.DbConnection.ExecuteScalarAsync<Guid?>(query, tag);
            return result.HasValue;
        }

        /// <summary>
        /// Returns true only when a row with that id existed and was removed.
        /// </summary>
        public async Task<bool> DeleteOperjTag(Guid id)
        {
            ValidateAndThrow(DbValidationAction.Delete);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = "DELETE FROM oik_operj_tags WHERE id = @Id RETURNING id";
            var result = await sql.DbConnection.ExecuteScalarAsync<Guid?>(query, new { Id = id });
            return result.HasValue;
        }

        #region Placards
        
        /// <summary>
        /// The LEFT JOIN keeps placards whose type_id has no matching type row. Their priority is
        /// null, and in ascending PostgreSQL order nulls sort last. Ties are broken by creation
        /// time.
        /// </summary>
        public async Task<IReadOnlyCollection<PlacardDto>> GetAllPlacards()
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // This query reads equipment_name but not offset_x or offset_y, so those DTO fields
            // keep their default values here. The scheme-filtered queries below do the reverse.
            const string query =
                @"SELECT pl.id, type_id, created_time, operator, index, comment, scale, position, equipment_name,
                   tob_scheme, tob_type, tob_object
            FROM oik_placards_active AS pl
              LEFT JOIN oik_placards_types AS t ON t.id = pl.type_id 
            ORDER BY t.priority, pl.created_time";

            return (await sql.DbConnection.QueryAsync<PlacardDto>(query)).ToList();
        }

        /// <summary>
        /// Same ordering as GetAllPlacards, limited to placards placed directly on the given
        /// scheme.
        /// </summary>
        public async Task<IReadOnlyCollection<PlacardDto>> GetSchemePlacards(int schemeId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query =
                @"SELECT pl.id, type_id, created_time, operator, index, comment, scale, position, offset_x, offset_y,
                                   tob_scheme, tob_type, tob_object
                            FROM oik_placards_active AS pl
                              LEFT JOIN oik_placards_types AS t ON t.id = pl.type_id 
                            WHERE tob_scheme = @SchemeId
                            ORDER BY t.priority, pl.created_time";
                                         
            return (await sql.DbConnection.QueryAsync<PlacardDto>(query, new { SchemeId = schemeId })).ToList();
        }

        /// <summary>
        /// Returns permitted portable grounds as PlacardDto rows carrying only placement fields.
        /// Id, type, operator and similar fields stay at their defaults.
        /// </summary>
        public async Task<IReadOnlyCollection<PlacardDto>> GetSchemePermittedGrounds(int schemeId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query =
                @"SELECT tob_scheme, tob_type, tob_object, position, scale, offset_x, offset_y
                            FROM oik_placards_permitted_grounds
                            WHERE tob_scheme = @SchemeId";

            return (await sql.DbConnection.QueryAsync<PlacardDto>(query, new { SchemeId = schemeId })).ToList();
        }

        /// <summary>
        /// count(*) always returns exactly one row, so the result is 0, not a default, when the
        /// scheme has no placards.
        /// </summary>
        public async Task<int> GetSchemePlacardsCount(int schemeId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = "SELECT count(*) FROM oik_placards_active WHERE tob_scheme = @SchemeId";
            return await sql.DbConnection.QueryFirstOrDefaultAsync<int>(query, new { SchemeId = schemeId });
        }

        /// <summary>
        /// Counts bindings whose own scheme is the given one. These are the rows that link this
        /// scheme's objects to parent objects in the "including parents" queries below.
        /// </summary>
        public async Task<int> GetSchemeBindingsCount(int schemeId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = "SELECT count(*) FROM oik_sch_bindings WHERE tob_scheme = @SchemeId";
            return await sql.DbConnection.QueryFirstOrDefaultAsync<int>(query, new { SchemeId = schemeId });
        }

        /// <summary>
        /// Combines grounds placed on the scheme itself with grounds placed on parent objects that
        /// this scheme's objects are bound to.
        /// </summary>
        public async Task<IReadOnlyCollection<PlacardDto>> GetSchemePermittedGroundsIncludingParents(int schemeId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            
            const string directGrounds =
                @"SELECT tob_scheme, tob_type, tob_object, position, scale, offset_x, offset_y
                            FROM oik_placards_permitted_grounds
                            WHERE tob_scheme = @SchemeId";
            
            var dtos = (await sql.DbConnection.QueryAsync<PlacardDto>(directGrounds, new { SchemeId = schemeId }));
            
            // A ground on a parent object matches each binding whose parent triple equals the
            // ground's triple. The row is reported under the binding's own tob triple, so the
            // inherited ground shows up at the child object's address on this scheme.
            const string childGroundsQuery =
                @"SELECT scale, position, offset_x, offset_y,
                                         b.tob_scheme, b.tob_type, b.tob_object
                                  FROM oik_placards_permitted_grounds AS pg
                                    JOIN oik_sch_bindings AS b ON pg.tob_scheme = b.parent_scheme AND
                                                                  pg.tob_type = b.parent_type AND
                                                                  pg.tob_object = b.parent_object
                                  WHERE b.tob_scheme = @SchemeId";
            var childPlacards = (await sql.DbConnection.QueryAsync<PlacardDto>(childGroundsQuery, new { SchemeId = schemeId }));

            // Direct grounds come first, then inherited ones. No duplicates are removed, and only
            // one level of bindings is followed.
            return dtos.Concat(childPlacards).ToList();
        }
        
        /// <summary>
        /// Same pattern as GetSchemePermittedGroundsIncludingParents, but for active placards:
        /// direct placards first, then placards on bound parent objects re-addressed to the child
        /// object.
        /// </summary>
        public async Task<IReadOnlyCollection<PlacardDto>> GetSchemePlacardsIncludingParents(int schemeId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string directPlacards =
                @"SELECT pl.id, type_id, created_time, operator, index, comment, scale, position, offset_x, offset_y,
                                   tob_scheme, tob_type, tob_object
                            FROM oik_placards_active AS pl
                              LEFT JOIN oik_placards_types AS t ON t.id = pl.type_id 
                            WHERE tob_scheme = @SchemeId
                            ORDER BY t.priority, pl.created_time";
            
            var dtos = (await sql.DbConnection.QueryAsync<PlacardDto>(directPlacards, new { SchemeId = schemeId }));

            // Each query is sorted by type priority and time on its own. After concatenation the
            // list is therefore two sorted runs, not one sorted whole.
            const string childPlacardsQuery =
                @"SELECT pl.id, type_id, created_time, operator, index, comment, scale, position, offset_x, offset_y, 
                                         b.tob_scheme, b.tob_type, b.tob_object
                                  FROM oik_placards_active AS pl
                                    JOIN oik_sch_bindings AS b ON pl.tob_scheme = b.parent_scheme AND
                                                                  pl.tob_type = b.parent_type AND
                                                                  pl.tob_object = b.parent_object
                                    LEFT JOIN oik_placards_types AS t ON t.id = pl.type_id 
                                  WHERE b.tob_scheme = @SchemeId
                                  ORDER BY t.priority, pl.created_time";
            var placards = await sql.DbConnection.QueryAsync<PlacardDto>(childPlacardsQuery, new { SchemeId = schemeId });
            
            return dtos.Concat(placards).ToList();
        }

        /// <summary>
        /// A null index never conflicts, and the method returns false without touching the
        /// database. Otherwise, for example, type 3 with index 5 returns true if any active placard
        /// of type 3 already has index 5. Indexes are only compared within a type.
        /// </summary>
        public async Task<bool> IsPlacardIndexAlreadyTaken(int typeId, int? index)
        {
            if (!index.HasValue)
                return false;

            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query =
                @"SELECT EXISTS(
                             SELECT 1 
                             FROM oik_placards_active 
                             WHERE type_id = @TypeId AND index = @Index
                            )";

            return await sql.DbConnection.QuerySingleAsync<bool>(query, new { Index = index, TypeId = typeId });
        }

        /// <summary>
        /// Returns the new placard's id, which is generated on the client before the insert.
        /// </summary>
        public async Task<Guid> AddPlacard(Tob tob, int typeId, int? index, string comment, float scale,
            PlacardPosition position, string equipmentName)
        {
            ValidateAndThrow(DbValidationAction.Insert);

            var id = Guid.NewGuid();
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query =
                @"INSERT INTO oik_placards_active
                            (id, type_id, created_time, operator, index, comment, tob_scheme, tob_type, tob_object, scale, position, equipment_name)
                            VALUES
                            (@Id, @TypeId, oik_systemtime(), @Operator, @Index, @Comment, @TobScheme, @TobType, @TobObject, @Scale, @Position, @EquipmentName)";

            // The operator name is taken from the current user at insert time, not passed in by
            // the caller. The tob scheme and object are stored as ints.
            await sql.DbConnection.ExecuteAsync(query, new
            {
                Id = id,
                TypeId = typeId,
                Operator = _infr.UserService.GetName(),
                Index = index,
                Comment = comment,
                TobScheme = (int)tob.Scheme,
                TobType = tob.Type,
                TobObject = (int)tob.Object,
                Scale = scale,
                Position = position,
                EquipmentName = equipmentName
            });
            return id;
        }

        /// <summary>
        /// A null placard is ignored before validation runs. Only placard.Id is used to find the
        /// row.
        /// </summary>
        public async Task DeletePlacard(Placard placard)
        {
            if (placard == null)
                return;

            ValidateAndThrow(DbValidationAction.Delete);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = "DELETE FROM oik_placards_active WHERE id = @Id";
            await sql.DbConnection.ExecuteAsync(query, new { Id = placard.Id });
        }

        /// <summary>
        /// Changes only index, comment, scale and position. Type, target object, operator, creation
        /// time and offsets are left as stored.
        /// </summary>
        public async Task UpdatePlacard(Placard placard, int? index, string comment, float scale,
            PlacardPosition position)
        {
            if (placard == null)
                return;

            ValidateAndThrow(DbValidationAction.Update);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query =
                @"UPDATE oik_placards_active
                            SET index = @Index, comment = @Comment, scale = @Scale, position = @Position
                            WHERE id = @Id";
            await sql.DbConnection.ExecuteAsync(query, new
            {
                Id = placard.Id,
                Index = index,
                Comment = comment,
                Scale = scale,
                Position = position
            });
        }

        /// <summary>
        /// A null offset is written as SQL NULL, which clears that offset rather than leaving it
        /// unchanged.
        /// </summary>
        public async Task UpdatePlacardOffset(Placard placard, int? offsetX, int? offsetY)
        {
            if (placard == null)
                return;

            ValidateAndThrow(DbValidationAction.Update);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query =
                @"UPDATE oik_placards_active
                            SET offset_x = @OffsetX, offset_y = @OffsetY
                            WHERE id = @Id";
            await sql.DbConnection.ExecuteAsync(query, new { Id = placard.Id, OffsetX = offsetX, OffsetY = offsetY });
        }

        /// <summary>
        /// A null element gives an empty result. Otherwise the log is looked up by the element's
        /// CimGuid.
        /// </summary>
        public async Task<IReadOnlyCollection<UserActionEquipmentLogDto>> GetPlacardsLogForElement(Tob tob)
        {
            if (tob == null)
                return Array.Empty<UserActionEquipmentLogDto>();

            return await GetPlacardsLogForEquipment(tob.CimGuid);
        }

        public async Task<IReadOnlyCollection<UserActionEquipmentLogDto>> GetPlacardsLogForEquipment(Guid equipmentId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // The category number is inlined from the enum, while the equipment id is a bound
            // parameter. The id is also selected back as a uuid column, so every row carries the
            // requested equipment_id. Entries come newest first.
            var query =
                $@"SELECT @EquipmentId::uuid AS equipment_id, time, user_name, text
                            FROM oik_user_actions_log
                            WHERE category = {(int)TmUserActionCategory.Placards} AND extra_id = @EquipmentId
                            ORDER BY time DESC";

            return (await sql.DbConnection.QueryAsync<UserActionEquipmentLogDto>(query, new { EquipmentId = equipmentId })).ToList();
        }

        /// <summary>
        /// Records that a portable ground may be placed on the given element. A null tob is
        /// ignored, and a null tmAddr stores NULL for tma_status.
        /// </summary>
        public async Task PermitPortableGround(Tob tob, PlacardPosition position, float scale, TmAddr tmAddr)
        {
            if (tob == null)
                return;

            ValidateAndThrow(DbValidationAction.Insert);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query =
                @"INSERT INTO oik_placards_permitted_grounds
                            (equipment_id, tob_scheme, tob_type, tob_object, tma_status, position, scale)
                            VALUES
                            (@EquipmentId, @TobScheme, @TobType, @TobObject, @TmaStatus, @Position, @Scale)";

            await sql.DbConnection.ExecuteAsync(query,
                new
                {
                    EquipmentId = tob.CimGuid,
                    TobScheme = (int)tob.Scheme,
                    TobType = tob.Type,
                    TobObject = (int)tob.Object,
                    Position = position,
                    Scale = scale,
                    TmaStatus = tmAddr?.ToTma()
                });
        }

        /// <summary>
        /// Removes every permitted-ground row for the element's CimGuid, whatever scheme it was
        /// placed on.
        /// </summary>
        public async Task ForbidPortableGround(Tob tob)
        {
            if (tob == null)
                return;

            ValidateAndThrow(DbValidationAction.Delete);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = "DELETE FROM oik_placards_permitted_grounds WHERE equipment_id = @Id";
            await sql.DbConnection.ExecuteAsync(query, new { Id = tob.CimGuid });
        }
        /// <summary>
        /// Types come sorted by descending priority, the opposite direction to the ascending
        /// t.priority order used in the placard queries above.
        /// </summary>
        public async Task<IReadOnlyCollection<PlacardType>> GetPlacardTypes()
        {
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = @"SELECT id, name, action, icon, priority
                                   FROM oik_placards_types
                                   ORDER BY priority DESC, id";

            return (await sql.DbConnection.QueryAsync<PlacardType>(query)).ToList();
        }

        /// <summary>
        /// Counts the active placards that reference the type.
        /// </summary>
        public async Task<int> GetPlacardTypeUsageCount(int placardTypeId)
        {
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query =
                @"SELECT count(*) FROM oik_placards_active WHERE type_id = @PlacardTypeId";
            return await sql.DbConnection.QuerySingleAsync<int>(query, new { PlacardTypeId = placardTypeId });
        }

        /// <summary>
        /// Returns one more than the highest stored type id: an empty table gives 1, and ids 2 and
        /// 7 give 8. The value is only computed, not reserved.
        /// </summary>
        public async Task<int> GetNextPlacardTypeId()
        {
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = "SELECT coalesce(max(id), 0) + 1 FROM oik_placards_types";
            return await sql.DbConnection.QuerySingleAsync<int>(query);
        }

        /// <summary>
        /// True when a type row with this id already exists.
        /// </summary>
        public async Task<bool> IsPlacardTypeIdTaken(int placardTypeId)
        {
            ValidateAndThrow(DbValidationAction.Select);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            var query =
                @"SELECT exists(SELECT 1 FROM oik_placards_types WHERE id = @PlacardTypeId)";
            return await sql.DbConnection.QuerySingleAsync<bool>(query, new { PlacardTypeId = placardTypeId });
        }

        /// <summary>
        /// The id is inserted as given by the caller. A null type is ignored before validation.
        /// </summary>
        public async Task CreatePlacardType(PlacardType placardType)
        {
            if (placardType == null)
                return;

            ValidateAndThrow(DbValidationAction.Insert);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = @"INSERT INTO oik_placards_types
                                   (id, name, action, icon, priority)
                                   VALUES
                                   (@Id, @Name, @Action, @Icon, @Priority)";
            await sql.DbConnection.ExecuteAsync(query, placardType);
        }

        /// <summary>Writes the edited type over the stored one with the original id (the id itself may change).</summary>
        public async Task UpdatePlacardType(PlacardType placardType, int originalId)
        {
            // The id to match and the id to write are passed separately. For example, originalId 4
            // with placardType.Id 9 moves the row from id 4 to id 9.
            ValidateAndThrow(DbValidationAction.Update);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = @"UPDATE oik_placards_types
                                   SET id = @Id, name = @Name, action = @Action, icon = @Icon, priority = @Priority
                                   WHERE id = @OriginalId";
            await sql.DbConnection.ExecuteAsync(query, new
            {
                placardType.Id,
                placardType.Name,
                placardType.Action,
                placardType.Icon,
                placardType.Priority,
                OriginalId = originalId,
            });
        }

        /// <summary>
        /// The row is matched by the passed type's Id only.
        /// </summary>
        public async Task DeletePlacardType(PlacardType placardType)
        {
            ValidateAndThrow(DbValidationAction.Delete);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = "DELETE FROM oik_placards_types WHERE id = @Id";
            await sql.DbConnection.ExecuteAsync(query, new { placardType.Id });
        }
        #endregion
    }
}
