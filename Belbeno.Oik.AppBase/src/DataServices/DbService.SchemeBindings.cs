/*
 * Reads and edits rows of oik_sch_bindings, each row keyed by an element (scheme, type, object)
 * plus its id column. The public Find, Add and Update wrappers differ only in what they pass to
 * three private helpers. FindSchemeBinding adds a caller-given SQL condition to the element and
 * binding-type filter. AddSchemeBinding inserts one row with the unused columns left null, and
 * UpdateSchemeBinding applies a caller-given SET list. Each call opens and disposes its own
 * connection, so calls share no state and need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// Scheme object bindings (oik_sch_bindings), as the scheme module (021) reads and edits them.
    /// A binding's id is the table's id column, the one every part edits and deletes a binding by.
    /// </summary>
    public partial class DbService
    {
        /// <summary>
        /// This column is spliced into every query here that selects, returns or matches a binding
        /// by id, so changing it changes all of them together.
        /// </summary>
        private const string SchemeBindingIdSql = "id";

        /// <summary>
        /// order_ix is coalesced, so a row with a null order reads as 0 in the DTO and sorts with
        /// the 0 rows.
        /// </summary>
        private const string SchemeBindingColumnsSql =
            "binding_type, tob_scheme, tob_type, tob_object, tma, tma_type, name, value, parent_scheme, parent_type, parent_object, coalesce(order_ix, 0) AS order_ix";

        public async Task<List<SchemeBindingDto>> GetSchemeBindings(int schemeId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // Rows are ordered by order_ix, and by binding type where the order is equal.
            var query = $@"SELECT {SchemeBindingIdSql} AS id, {SchemeBindingColumnsSql}
                           FROM oik_sch_bindings
                           WHERE tob_scheme = @SchemeId
                           ORDER BY order_ix, binding_type";
            return (await sql.DbConnection.QueryAsync<SchemeBindingDto>(query, new { SchemeId = schemeId })).ToList();
        }

        /// <summary>
        /// The scheme's own bindings, then the bindings of the objects its elements link to
        /// ("Ссылка на элемент"), each given as a binding of the linking element.
        /// </summary>
        public async Task<List<SchemeBindingDto>> GetSchemeBindingsIncludingParents(int schemeId)
        {
            // The scheme's own bindings come first and the joined rows are appended after them, so
            // the list is two separately ordered runs, not one merged order.
            var result = await GetSchemeBindings(schemeId);
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // Each binding b of this scheme whose parent columns name an object is joined to every
            // binding pb of that object. The row keeps pb's id, type, address and name/value but
            // takes b's element key and order, so it reads as a binding of the linking element. If
            // element (5, 2, 7) points at (9, 1, 3), which has two bindings, the query gives two
            // rows keyed (5, 2, 7). A null parent never joins, and the parent columns are not
            // selected.
            const string query = @"SELECT pb.id AS id,
                                          pb.binding_type, b.tob_scheme, b.tob_type, b.tob_object, pb.tma, pb.tma_type, pb.name, pb.value,
                                          coalesce(b.order_ix, 0) AS order_ix
                                   FROM oik_sch_bindings b
                                     JOIN oik_sch_bindings pb ON b.parent_scheme = pb.tob_scheme AND
                                                                 b.parent_type = pb.tob_type AND
                                                                 b.parent_object = pb.tob_object
                                   WHERE b.tob_scheme = @SchemeId
                                   ORDER BY b.order_ix, pb.binding_type";
            result.AddRange(await sql.DbConnection.QueryAsync<SchemeBindingDto>(query, new { SchemeId = schemeId }));
            return result;
        }

        /// <summary>
        /// "TRUE" leaves only the element and binding-type filter, so any binding of that type on
        /// the element matches.
        /// </summary>
        public Task<Guid?> FindTmBinding(Tob tob, TobBindingType type) =>
            FindSchemeBinding(tob, type, "TRUE", new { });

        public Task<Guid?> FindTmBindingWithAddr(Tob tob, TmAddr tmAddr, TobBindingType type) =>
            FindSchemeBinding(tob, type, "tma = @Tma AND tma_type = @TmaType", new { Tma = tmAddr.ToTma(), TmaType = (int)tmAddr.Type });

        /// <summary>
        /// IS NOT DISTINCT FROM lets a null name or value match a stored null, which plain = would
        /// not.
        /// </summary>
        public Task<Guid?> FindNameValueBinding(Tob tob, TobBindingType type, string name, string value) =>
            FindSchemeBinding(tob, type, "name IS NOT DISTINCT FROM @Name AND value IS NOT DISTINCT FROM @Value", new { Name = name, Value = value });

        public Task<Guid?> FindParentBinding(Tob tob) =>
            FindSchemeBinding(tob, TobBindingType.ParentTob, "TRUE", new { });

        public Task<Guid> AddTmBinding(Tob tob, TmAddr tmAddr, TobBindingType type, int orderIx) =>
            AddSchemeBinding(tob, type, tmAddr.ToTma(), (int)tmAddr.Type, null, null, null, orderIx);

        public Task<Guid> AddNameValueBinding(Tob tob, TobBindingType type, string name, string value, int orderIx) =>
            AddSchemeBinding(tob, type, null, null, name, value, null, orderIx);

        /// <summary>
        /// A parent binding always gets order 0 and carries no address or name/value.
        /// </summary>
        public Task<Guid> AddParentBinding(Tob tob, Tob parentTob) =>
            AddSchemeBinding(tob, TobBindingType.ParentTob, null, null, null, null, parentTob, 0);

        public Task<bool> UpdateTmBindingAddr(TobBinding binding, TmAddr tmAddr) =>
            UpdateSchemeBinding(binding, "tma = @Tma, tma_type = @TmaType", new { Tma = tmAddr.ToTma(), TmaType = (int)tmAddr.Type });

        public Task<bool> UpdateNameValueBinding(TobBinding binding, string name, string value) =>
            UpdateSchemeBinding(binding, "name = @Name, value = @Value", new { Name = name, Value = value });

        public Task<bool> UpdateBindingType(TobBinding binding, TobBindingType newType) =>
            UpdateSchemeBinding(binding, "binding_type = @NewType", new { NewType = (int)newType });

        public async Task<bool> DeleteBinding(TobBinding binding)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // The match needs both the element key and the id. A binding passed with an element
            // other than its row's deletes nothing and gives false.
            var query = $@"DELETE FROM oik_sch_bindings
                           WHERE tob_scheme = @Scheme AND tob_type = @Type AND tob_object = @Object AND {SchemeBindingIdSql} = @Id";
            return await sql.DbConnection.ExecuteAsync(query, new { binding.Tob.Scheme, binding.Tob.Type, binding.Tob.Object, binding.Id }) > 0;
        }

        /// <summary>Deletes every binding of the element; gives how many there were.</summary>
        public async Task<int> DeleteAllElementBindings(Tob tob)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // There is no binding-type filter, so address, name/value and parent bindings of the
            // element are all removed. The result is 0 when the element had none.
            const string query = @"DELETE FROM oik_sch_bindings
                                   WHERE tob_scheme = @Scheme AND tob_type = @Type AND tob_object = @Object";
            return await sql.DbConnection.ExecuteAsync(query, new { tob.Scheme, tob.Type, tob.Object });
        }

        /// <summary>
        /// condition is spliced into the SQL text as given, and its values travel in extra, merged
        /// with the element and type parameters into one set. LIMIT 1 without ORDER BY returns an
        /// unspecified match when several rows qualify, and null when none does.
        /// </summary>
        private async Task<Guid?> FindSchemeBinding(Tob tob, TobBindingType type, string condition, object extra)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            var parameters = new DynamicParameters(extra);
            parameters.AddDynamicParams(new { tob.Scheme, tob.Type, tob.Object, BindingType = (int)type });
            var query = $@"SELECT {SchemeBindingIdSql}
                           FROM oik_sch_bindings
                           WHERE tob_scheme = @Scheme AND tob_type = @Type AND tob_object = @Object AND binding_type = @BindingType AND {condition}
                           LIMIT 1";
            return await sql.DbConnection.QueryFirstOrDefaultAsync<Guid?>(query, parameters);
        }

        /// <summary>
        /// A null argument is stored as NULL, and a null parent leaves all three parent columns
        /// null. RETURNING hands back the new row's id in the same round trip.
        /// </summary>
        private async Task<Guid> AddSchemeBinding(Tob tob, TobBindingType type, int? tma, int? tmaType, string name, string value, Tob parent, int orderIx)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            var query = $@"INSERT INTO oik_sch_bindings (binding_type, tob_scheme, tob_type, tob_object, tma, tma_type, name, value,
                                                         parent_scheme, parent_type, parent_object, order_ix)
                           VALUES (@BindingType, @Scheme, @Type, @Object, @Tma, @TmaType, @Name, @Value,
                                   @ParentScheme, @ParentType, @ParentObject, @OrderIx)
                           RETURNING {SchemeBindingIdSql}";
            return await sql.DbConnection.ExecuteScalarAsync<Guid>(query, new
            {
                BindingType = (int)type, tob.Scheme, tob.Type, tob.Object, Tma = tma, TmaType = tmaType, Name = name, Value = value,
                ParentScheme = parent?.Scheme, ParentType = parent?.Type, ParentObject = parent?.Object, OrderIx = orderIx
            });
        }

        /// <summary>
        /// assignments is spliced into SET as given, with its values in values. The WHERE matches
        /// the binding's element and id, so the result is true only when that row existed and was
        /// changed.
        /// </summary>
        private async Task<bool> UpdateSchemeBinding(TobBinding binding, string assignments, object values)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            var parameters = new DynamicParameters(values);
            parameters.AddDynamicParams(new { binding.Tob.Scheme, binding.Tob.Type, binding.Tob.Object, binding.Id });
            var query = $@"UPDATE oik_sch_bindings SET {assignments}
                           WHERE tob_scheme = @Scheme AND tob_type = @Type AND tob_object = @Object AND {SchemeBindingIdSql} = @Id";
            return await sql.DbConnection.ExecuteAsync(query, parameters) > 0;
        }
    }
}
