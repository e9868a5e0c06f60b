/*
 * Reads, for one element, the binding-change entries of the user actions log, matched by the
 * element's CIM guid and the binding category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices
{
    public partial class DbService
    {
        /// <summary>The journal of the element's binding changes, newest first (as the placards' one).</summary>
        public async Task<IReadOnlyCollection<UserActionEquipmentLogDto>> GetBindingsLogForElement(Tob tob)
        {
            // A null element gives an empty list without opening a connection.
            if (tob == null)
                return Array.Empty<UserActionEquipmentLogDto>();
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // The guid parameter is echoed back as equipment_id, cast to uuid, so every row
            // carries the element's id.
            const string query = @"SELECT @EquipmentId::uuid AS equipment_id, time, user_name, text
                                   FROM oik_user_actions_log
                                   WHERE category = @Category AND extra_id = @EquipmentId
                                   ORDER BY time DESC";
            // The rows are copied into a list before the connection is disposed.
            return (await sql.DbConnection.QueryAsync<UserActionEquipmentLogDto>(query,
                new { EquipmentId = tob.CimGuid, Category = (int)TmUserActionCategory.Binding })).ToList();
        }
    }
}
