/*
 * Stores and reads documents in the database. Each document has a common oik_doc row with its id,
 * type, name and owner ids. A per-type table, chosen by DocumentTypeInfo.GetTableName, holds the
 * content and original filename, and further tables hold tags and scheme XSDE/JSON content. Every
 * method opens its own connection from _infr, runs one or a few Dapper statements and disposes it,
 * so calls share no state other than the database. Methods that change data call ValidateAndThrow
 * with the kind of change before they touch the database. Read rights from _userService are
 * applied either as query parameters (tag search) or as an in-memory filter after the query
 * (scheme and report lookups).
 */
using Belbeno.Oik.Tm.Interfaces;
using Dapper;
using AppBaseNs.DataPresentation;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Windows.Data;

namespace AppBaseNs.DataServices
{
    public partial class DbService
    {
        #region Document

        /// <summary>
        /// Returns the id and name of every document of one type, with no permission filtering.
        /// Dapper maps value tuples by column position, not by name, so the SELECT must keep id
        /// before name.
        /// </summary>
        public async Task<IReadOnlyCollection<(Guid documentId, string name)>> GetAllDocumentsInfoByType(DocumentType docType)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                // The enum parameter is sent as its underlying integer, which is what doc_type
                // stores.
                const string sqlCommand = "SELECT id, name FROM oik_doc WHERE doc_type = @DocType";

                var result = await sql.DbConnection.QueryAsync<(Guid id, string name)>(sqlCommand, new
                {
                    DocType = docType
                });

                return result.ToList();
            }
        }

        /// <summary>
        /// Looks up a document id by name within one type. Both sides are lowered, so "Plan" and
        /// "PLAN" match. With no ORDER BY, the first of several same-named rows is whichever the
        /// database returns first, and a missing row gives default(Guid).
        /// </summary>
        public async Task<Guid> GetDocumentIdByNameAndType(string name, DocumentType docType)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string sqlCommand = @"SELECT id
                            FROM oik_doc
                            WHERE doc_type = @DocType AND LOWER(name) = LOWER(@Name)";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<Guid>(sqlCommand, new
                {
                    Name = name,
                    DocType = docType
                });

                return result;
            }
        }

        /// <summary>
        /// Same name lookup as GetDocumentIdByNameAndType but across all types, so a name shared by
        /// two types resolves to either document.
        /// </summary>
        public async Task<Guid> FindDocumentIdByName(string name)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string sqlCommand = @"SELECT id
                            FROM oik_doc
                            WHERE LOWER(name) = LOWER(@Name)";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<Guid>(sqlCommand, new
                {
                    Name = name
                });

                return result;
            }
        }

        /// <summary>
        /// Maps an integer scheme number to the document id of the scheme row that stores it. When
        /// no row matches, the result is default(Guid).
        /// </summary>
        public async Task<Guid> FindDocumentIdBySchemeId(int schemeId)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string sqlCommand = @"SELECT id
                            FROM oik_doc_scheme
                            WHERE scheme_id = @SchemeId";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<Guid>(sqlCommand, new
                {
                    SchemeId = schemeId
                });

                return result;
            }
        }

        /// <summary>
        /// Searches documents by tag (case-insensitive) and applies the caller's read rights inside
        /// SQL. The WHERE on t.tag drops rows without a matching tag, so only tagged documents are
        /// returned.
        /// </summary>
        public async Task<IReadOnlyCollection<DocumentDto>> FindDocumentsByTag(string tag)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string sqlCommand = @"SELECT id, doc_type, name
                            FROM oik_doc
                              LEFT JOIN oik_doc_tags AS t ON t.doc_id = id  
                            WHERE LOWER(t.tag) = LOWER(@Tag) AND
                                  ((@CanReadAll) OR 
                                  (@CanReadCollective AND user_id IS NULL AND group_id IS NULL) OR
                                  (@CanReadGroup AND group_id = @GroupId) OR
                                  (user_id = @UserId))
                            ORDER BY name";

                // All five permission values are read from _userService at call time, so a change
                // of user or rights applies to the next call.
                var result = await sql.DbConnection.QueryAsync<DocumentDto>(sqlCommand, new
                {
                    Tag = tag,
                    UserId = _userService.GetUserId(),
                    GroupId = _userService.GetGroupId(),
                    CanReadAll = _userService.CanReadAllDocuments(),
                    CanReadCollective = _userService.CanReadCollectiveDocuments(),
                    CanReadGroup = _userService.CanReadGroupDocuments()
                });

                return result.ToList();
            }
        }

        /// <summary>
        /// Loads the common row including owner ids. When the id is unknown the result is null.
        /// </summary>
        public async Task<DocumentDto> GetDocument(Guid id)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string sqlCommand = @"SELECT id, doc_type, name, user_id, group_id
                            FROM oik_doc
                            WHERE id = @Id";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentDto>(sqlCommand, new
                {
                    Id = id
                });

                return result;
            }
        }

        /// <summary>
        /// Async variant of GetDocumentType. It returns the type's default value when the id is
        /// unknown.
        /// </summary>
        public async Task<DocumentType> GetDocumentTypeAsync(Guid docId)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string sqlCommand = "SELECT doc_type from oik_doc WHERE id = @Id";

                // This query runs synchronously on the already opened connection.
                var result = sql.DbConnection.QueryFirstOrDefault<DocumentType>(sqlCommand, new
                {
                    Id = docId
                });

                return result;
            }
        }

        /// <summary>
        /// Blocking variant for callers that cannot await. It uses the same query as
        /// GetDocumentTypeAsync.
        /// </summary>
        public DocumentType GetDocumentType(Guid docId)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                sql.Open();

                const string sqlCommand = "SELECT doc_type from oik_doc WHERE id = @Id";

                var result = sql.DbConnection.QueryFirstOrDefault<DocumentType>(sqlCommand, new
                {
                    Id = docId
                });

                return result;
            }
        }

        /// <summary>
        /// Lists each distinct tag once, ordered either by how many documents carry it or
        /// alphabetically.
        /// </summary>
        public async Task<IReadOnlyCollection<string>> GetAllDocumentTags(SettingsDocumentsTagsOrder order)
        {
            string orderString;
            // Popularity sorts groups by row count, so tags a (3 documents) and b (1 document)
            // come out as a, b. Any other enum value falls back to alphabetical order.
            if (order == SettingsDocumentsTagsOrder.Popularity)
            {
                orderString = "COUNT(*) DESC";
            }
            else
            {
                orderString = "tag";
            }

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                // Теги документов всех типов и всех юзеров (открыто для всех по SELECT)
                var sqlCommand = "SELECT tag FROM oik_doc_tags GROUP BY tag ORDER BY " + orderString;

                var result = await sql.DbConnection.QueryAsync<string>(sqlCommand);

                return result.ToList();
            }
        }

        /// <summary>
        /// Blocking counterpart of GetAllDocumentTags that always sorts alphabetically.
        /// </summary>
        public IReadOnlyCollection<string> GetAllDocumentTagsForWidgetSync()
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                sql.Open();

                const string sqlCommand = "SELECT tag FROM oik_doc_tags GROUP BY tag ORDER BY tag";

                var result = sql.DbConnection.Query<string>(sqlCommand);

                return result.ToList();
            }
        }

        /// <summary>
        /// Reads name, group and content for one document from its type-specific table into T. The
        /// join starts from the type table, so a row exists only when that table has the id. If
        /// oik_doc lacks it, name and group_id come back null.
        /// </summary>
        internal async Task<T?> GetDocumentSpecificDto<T>(DocumentType docType, Guid id) where T : DocumentSpecificDto
        {
            // The table name cannot be a SQL parameter, so it is resolved from the type first and
            // concatenated into the query.
            var tableName = DocumentTypeInfo.GetTableName(docType);

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"SELECT doc.name, doc.group_id, specific.content, specific.original_filename
                             FROM " + tableName + @" AS specific
                               LEFT JOIN oik_doc AS doc ON doc.id = specific.id 
                             WHERE specific.id = @Id";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<T>(sqlCommand, new
                {
                    Id = id
                });

                return result;
            }
        }

        /// <summary>
        /// Loads a scheme with its JSON content but not the XSDE content, which GetSchemeXsde reads
        /// separately. The alias JsonContent lets Dapper fill the DTO property of that name.
        /// </summary>
        internal async Task<DocumentSchemeDto?> GetSchemeDtoWithJsonContent(Guid id)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string sqlCommand = @"SELECT doc.name, doc.group_id, scheme.content_json AS JsonContent, scheme.original_filename, scheme.scheme_id, scheme.extra_info
                            FROM oik_doc_scheme AS scheme
                              LEFT JOIN oik_doc AS doc ON doc.id = scheme.id 
                            WHERE scheme.id = @Id";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentSchemeDto>(sqlCommand, new
                {
                    Id = id
                });

                return result;
            }
        }

        /// <summary>
        /// Same pattern as GetDocumentSpecificDto but for reports, adding the specialty column.
        /// </summary>
        internal async Task<DocumentReportDto?> GetReportDto(Guid id)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string sqlCommand = @"SELECT doc.name, doc.group_id, report.content, report.original_filename, report.specialty
                            FROM oik_doc_report AS report
                              LEFT JOIN oik_doc AS doc ON doc.id = report.id 
                            WHERE report.id = @Id";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<DocumentReportDto>(sqlCommand, new
                {
                    Id = id
                });

                return result;
            }
        }

        /// <summary>
        /// The table is chosen from document.DocType, so the DTO must carry the right type. A wrong
        /// type queries another table and usually yields null.
        /// </summary>
        internal async Task<string> GetDocumentOriginalFilename(DocumentDto document)
        {
            string tableName = DocumentTypeInfo.GetTableName(document.DocType);
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"SELECT original_filename
                             FROM " + tableName + @"
                             WHERE id = @Id";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<string>(sqlCommand, new
                {
                    Id = document.Id
                });

                return result;
            }
        }

        /// <summary>
        /// Returns the stored bytes, or null when the row is missing or content was never written.
        /// Content is null, for example, right after CreateDocumentWithoutContent.
        /// </summary>
        internal async Task<byte[]?> DownloadDocumentContent(DocumentDto document)
        {
            string tableName = DocumentTypeInfo.GetTableName(document.DocType);
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"SELECT content
                             FROM " + tableName + @"
                             WHERE id = @Id";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<byte[]>(sqlCommand, new
                {
                    Id = document.Id
                });

                return result;
            }
        }

        /// <summary>
        /// Reads the per-type default content row, keyed only by doc_type. It returns null when
        /// that type has none.
        /// </summary>
        internal async Task<byte[]?> DownloadDefaultDocumentTypeContent(DocumentType docType)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"SELECT content
                             FROM oik_doc_default_content
                             WHERE doc_type = @DocType";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<byte[]>(sqlCommand, new
                {
                    DocType = docType
                });

                return result;
            }
        }

        /// <summary>
        /// Creates a document in two steps on one connection. The oik_doc row comes first, then a
        /// bare row in the type table with the same id. Content and filename stay empty until
        /// UpdateDocumentContent is called.
        /// </summary>
        public async Task<Guid> CreateDocumentWithoutContent(DocumentType docType, string name, int? userId, int? groupId)
        {
            // The check runs before an id is generated or a connection opened.
            ValidateAndThrow(DbValidationAction.Insert);

            // The id is generated here rather than by the database, so it can be returned without
            // reading it back.
            var id = Guid.NewGuid();

            var tableName = DocumentTypeInfo.GetTableName(docType);

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"INSERT INTO oik_doc
                               (id, doc_type, name, user_id, group_id)
                               VALUES
                               (@Id, @DocType, @Name, @UserId, @GroupId)";

                await sql.DbConnection.ExecuteAsync(sqlCommand, new
                {
                    Id = id,
                    DocType = docType,
                    Name = name,
                    UserId = userId,
                    GroupId = groupId
                });

                // Only the id is set in the type row, so UpdateDocumentContent later finds a row
                // to update.
                sqlCommand = "INSERT INTO " + tableName + " (id) VALUES (@Id)";

                await sql.DbConnection.ExecuteAsync(sqlCommand, new { Id = id });

                return id;
            }
        }

        /// <summary>
        /// Scheme version of CreateDocumentWithoutContent. It fixes the type to Scheme and stores
        /// the external scheme number alongside the id, which lets FindDocumentIdBySchemeId resolve
        /// it later.
        /// </summary>
        public async Task<Guid> CreateSchemeWithoutContent(string name, int schemeId, int? userId, int? groupId)
        {
            ValidateAndThrow(DbValidationAction.Insert);

            var id = Guid.NewGuid();

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"INSERT INTO oik_doc
                               (id, doc_type, name, user_id, group_id)
                               VALUES
                               (@Id, @DocType, @Name, @UserId, @GroupId)";

                await sql.DbConnection.ExecuteAsync(sqlCommand, new
                {
                    Id = id,
                    DocType = DocumentType.Scheme,
                    Name = name,
                    UserId = userId,
                    GroupId = groupId
                });

                sqlCommand = "INSERT INTO oik_doc_scheme (id, scheme_id) VALUES (@Id, @SchemeId)";

                await sql.DbConnection.ExecuteAsync(sqlCommand, new { Id = id, SchemeId = schemeId });

                return id;
            }
        }

        /// <summary>
        /// Only the common row carries the name, so renaming touches no type table. An unknown id
        /// updates nothing without error.
        /// </summary>
        internal async Task RenameDocument(DocumentDto document, string name)
        {
            ValidateAndThrow(DbValidationAction.Update);

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();
                var sqlCommand = "UPDATE oik_doc SET name = @Name WHERE id = @Id";
                await sql.DbConnection.ExecuteAsync(sqlCommand, new { Id = document.Id, Name = name });
            }
        }

        /// <summary>
        /// Deletes only the oik_doc row by id.
        /// </summary>
        internal async Task DeleteDocument(DocumentDto document)
        {
            ValidateAndThrow(DbValidationAction.Delete);

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();
                var sqlCommand = "DELETE FROM oik_doc WHERE id = @Id";
                await sql.DbConnection.ExecuteAsync(sqlCommand, new { Id = document.Id });
            }
        }

        /// <summary>
        /// Writes both scheme representations and the filename in one statement. The text is cast
        /// to XML and JSON by the database, so malformed text makes the whole update fail.
        /// </summary>
        public async Task UpdateSchemeContent(Guid id, string xsdeContent, string jsonContent, string originalFilename)
        {
            ValidateAndThrow(DbValidationAction.Update);

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"UPDATE oik_doc_scheme 
                            SET content_xsde = CAST(@XsdeContent AS XML), 
                                content_json = CAST(@JsonContent AS JSON),
                                original_filename = @OriginalFilename
                            WHERE id = @Id";

                await sql.DbConnection.ExecuteAsync(sqlCommand, new { Id = id, XsdeContent = xsdeContent, JsonContent = jsonContent, OriginalFilename = originalFilename });
            }
        }

        /// <summary>
        /// Replaces only the JSON form and leaves the XSDE and filename as they are.
        /// </summary>
        public async Task UpdateSchemeJson(Guid id, string jsonContent)
        {
            ValidateAndThrow(DbValidationAction.Update);

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"UPDATE oik_doc_scheme 
                            SET content_json = CAST(@JsonContent AS JSON)
                            WHERE id = @Id";

                await sql.DbConnection.ExecuteAsync(sqlCommand, new { Id = id, JsonContent = jsonContent });
            }
        }

        /// <summary>
        /// Stores content and filename in the type table chosen from document.DocType. It returns
        /// true when at least one row was updated and false when no type row with that id exists.
        /// </summary>
        internal async Task<bool> UpdateDocumentContent(DocumentDto document, byte[] content, string originalFilename)
        {
            ValidateAndThrow(DbValidationAction.Update);

            var tableName = DocumentTypeInfo.GetTableName(document.DocType);

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"UPDATE " + tableName + @"
                             SET content = @Content, original_filename = @OriginalFilename
                             WHERE id = @Id";

                var resultNum = await sql.DbConnection.ExecuteAsync(sqlCommand, new
                {
                    Id = document.Id,
                    Content = content,
                    OriginalFilename = originalFilename
                });

                return resultNum > 0;
            }
        }

        /// <summary>
        /// Replaces both owner ids together. Passing null for both makes the document collective
        /// under the rules in FindDocumentsByTag.
        /// </summary>
        internal async Task SetDocumentUserGroupId(DocumentDto document, int? userId, int? groupId)
        {
            ValidateAndThrow(DbValidationAction.Update);

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"UPDATE oik_doc
                            SET user_id = @UserId, group_id = @GroupId
                            WHERE id = @Id";

                await sql.DbConnection.ExecuteAsync(sqlCommand, new
                {
                    Id = document.Id,
                    UserId = userId,
                    GroupId = groupId
                });
            }
        }

        /// <summary>
        /// Returns the tags of one document in database order, with no permission check.
        /// </summary>
        public async Task<IReadOnlyCollection<string>> GetDocumentTags(Guid id)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string sqlCommand = @"SELECT tag
                            FROM oik_doc_tags
                            WHERE doc_id = @Id";

                var result = await sql.DbConnection.QueryAsync<string>(sqlCommand, new
                {
                    Id = id
                });

                return result.ToList();
            }
        }

        /// <summary>
        /// Adds one tag row for the document.
        /// </summary>
        public async Task AddTagToDocument(DocumentDto document, string tag)
        {
            ValidateAndThrow(DbValidationAction.Insert);

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"INSERT INTO oik_doc_tags 
                                              (tag, doc_id) 
                                              VALUES 
                                              (@Tag, @DocId)";

                await sql.DbConnection.ExecuteAsync(sqlCommand, new { Tag = tag, DocId = document.Id });
            }
        }

        /// <summary>
        /// Unlike the LOWER comparison in FindDocumentsByTag, this compares the tag exactly, so
        /// "Plan" does not remove "plan".
        /// </summary>
        public async Task RemoveTagFromDocument(DocumentDto document, string tag)
        {
            ValidateAndThrow(DbValidationAction.Delete);

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = @"DELETE FROM oik_doc_tags 
                                              WHERE tag = @Tag AND doc_id = @DocId";

                await sql.DbConnection.ExecuteAsync(sqlCommand, new { Tag = tag, DocId = document.Id });
            }
        }

        /// <summary>
        /// Reads the user action log entries of one document, newest first.
        /// </summary>
        public async Task<IReadOnlyCollection<UserActionDocumentLogDto>> GetDocumentLog(

            Guid docId)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                // The doc_id column is filled from the requested id so every DTO carries it, and
                // extra_int is read as the document type. The category is fixed to document
                // actions.
                var sqlCommand = @$"SELECT '{docId}'::uuid AS doc_id, extra_int AS doc_type, time, user_name, text
                            FROM oik_user_actions_log
                            WHERE category = {(int)TmUserActionCategory.Documents} AND extra_id = @DocumentId
                            ORDER BY time DESC";

                var results = await sql.DbConnection.QueryAsync<UserActionDocumentLogDto>(sqlCommand, new { DocumentId = docId });

                return results.ToList();
            }
        }

        /// <summary>
        /// Finds schemes bound to a telemetry address. Read rights are applied after the query
        /// through CanAccessDocument, not in SQL.
        /// </summary>
        public async Task<IReadOnlyCollection<DocumentDto>> GetSchemesByTmAddr(Belbeno.Oik.Tm.Interfaces.TmAddr addr)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                // DISTINCT keeps a scheme once when it binds the same address several times.
                const string sqlCommand = @"SELECT DISTINCT doc.id, doc.name, doc.user_id, doc.group_id
                            FROM oik_sch_bindings AS b
                                LEFT JOIN oik_doc_scheme AS sch ON scheme_id = tob_scheme
                                LEFT JOIN oik_doc AS doc ON doc.id = sch.id
                            WHERE b.tma = @Tma AND b.binding_type = @BindingType
                            ORDER BY doc.name";

                var sqlResults = await sql.DbConnection.QueryAsync<DocumentDto>(sqlCommand, new
                {
                    Tma = addr.ToTma(),
                    BindingType = addr.Type switch
                    {
                        Belbeno.Oik.Tm.Interfaces.TmType.Analog => TobBindingType.MainTmAnalog,
                        Belbeno.Oik.Tm.Interfaces.TmType.Accum => TobBindingType.MainTmAccum,
                        _ => TobBindingType.MainTmStatus
                    }
                });

                // Documents the caller may not read are dropped here, and ToList below runs the
                // filter once while the connection is still open.
                var sqlResultsValidatable = sqlResults.Where(doc => 
                _userService.CanAccessDocument(DocumentValidationAction.Read, doc.UserId, doc.GroupId));

                return sqlResultsValidatable.ToList();
            }
        }

        /// <summary>
        /// Lists reports of one specialty ordered by name, filtered in memory by read rights.
        /// Requiring report.specialty in WHERE keeps only documents that have a report row.
        /// </summary>
        public async Task<IReadOnlyCollection<DocumentDto>> GetReportsBySpecialty(ReportSpecialty specialty)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string sqlCommand = @"SELECT doc.id, doc.name, report.specialty, doc.user_id, doc.group_id
                            FROM oik_doc AS doc
                              LEFT JOIN oik_doc_report AS report ON doc.id = report.id
                            WHERE (doc.doc_type = @DocType) AND (report.specialty = @Specialty)
                            ORDER BY doc.name";

                var sqlResults = await sql.DbConnection.QueryAsync<DocumentDto>(sqlCommand, new 
                { 
                    DocType = DocumentType.Report,
                    Specialty = specialty,
                    UserId = _userService.GetUserId(),
                    GroupId = _userService.GetGroupId()
                });

                var sqlResultsValidatable = sqlResults.Where(doc =>
                _userService.CanAccessDocument(DocumentValidationAction.Read, doc.UserId, doc.GroupId));

                return sqlResultsValidatable.ToList();
            }
        }

        /// <summary>
        /// Removes all schemes. The common rows of type Scheme go first, then every row of
        /// oik_doc_scheme, including any without a matching oik_doc row.
        /// </summary>
        public async Task ClearSchemes()
        {
            ValidateAndThrow(DbValidationAction.Delete);

            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                var sqlCommand = "DELETE FROM oik_doc WHERE doc_type = @SchemeDocType";
                await sql.DbConnection.ExecuteAsync(sqlCommand, new { SchemeDocType = DocumentType.Scheme });

                sqlCommand = "DELETE FROM oik_doc_scheme";
                await sql.DbConnection.ExecuteAsync(sqlCommand);
            }
        }

        /// <summary>
        /// Returns the XSDE text, or null when the row or the column is missing.
        /// ConfigureAwait(false) lets the continuations run without returning to the caller's
        /// synchronization context.
        /// </summary>
        public async Task<string?> GetSchemeXsde(Guid id)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync().ConfigureAwait(false);

                const string sqlCommand = @"SELECT content_xsde FROM oik_doc_scheme WHERE id = @Id";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<string>(sqlCommand, new
                {
                    Id = id
                }).ConfigureAwait(false);

                return result;
            }
        }

        /// <summary>
        /// Returns the scheme number and JSON content mapped by position. An unknown id gives the
        /// default tuple, zero and null.
        /// </summary>
        public async Task<(int, string)> GetSchemeIdAndJson(Guid id)
        {
            using (var sql = _infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync();

                const string sqlCommand = @"SELECT scheme_id, content_json FROM oik_doc_scheme WHERE id = @Id";

                var result = await sql.DbConnection.QueryFirstOrDefaultAsync<(int, string)>(sqlCommand, new
                {
                    Id = id
                });

                return result;
            }
        }

        #endregion
    }
}
