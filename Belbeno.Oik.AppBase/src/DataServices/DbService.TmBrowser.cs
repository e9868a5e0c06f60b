/*
 * Finds and deletes scheme bindings by list id or by binding id. Each call first checks the
 * service's select or delete rights and then opens its own connection.
 */
using Dapper;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices;

public partial class DbService
{
    /// <summary>
    /// The scheme bindings that point at a user list (binding type TmTagList, the list id as value).
    /// </summary>
    public async Task<IReadOnlyCollection<SchemeBindingDto>> FindTmTagListBindings(Guid tmTagListId)
    {
        ValidateAndThrow(DbValidationAction.Select);

        using var sql = _infr.CreateOikSqlConnection();

        await sql.OpenAsync();

        // value is compared as text against the list id in Guid.ToString() form, lowercase with
        // hyphens, so a value stored in any other form does not match.
        var dtos = await sql.DbConnection.QueryAsync<SchemeBindingDto>(
            @"SELECT id, binding_type AS BindingType, tob_scheme AS TobScheme, tob_type AS TobType,
                     tob_object AS TobObject, tma, tma_type AS TmaType, name, value,
                     parent_scheme AS ParentScheme, parent_type AS ParentType,
                     parent_object AS ParentObject, order_ix AS OrderIx
              FROM oik_sch_bindings
              WHERE binding_type = @BindingType AND value = @Value",
            new { BindingType = (int)TobBindingType.TmTagList, Value = tmTagListId.ToString() });
        return dtos.ToList();
    }

    /// <summary>
    /// Deletes by id alone, unlike the overload that takes a TobBinding. It gives no sign of
    /// whether a row existed.
    /// </summary>
    public async Task DeleteBinding(Guid id)
    {
        ValidateAndThrow(DbValidationAction.Delete);

        using var sql = _infr.CreateOikSqlConnection();

        await sql.OpenAsync();

        await sql.DbConnection.ExecuteAsync(
            "DELETE FROM oik_sch_bindings WHERE id = @Id",
            new { Id = id });
    }
}
