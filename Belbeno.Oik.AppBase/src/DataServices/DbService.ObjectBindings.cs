using System;
using System.Threading.Tasks;
using Dapper;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// Bindings of TM points to technological objects, as the scheme module's object bindings editor (021)
    /// adds and removes them. They live with the other scheme object bindings (oik_sch_bindings), which the
    /// scheme document reloads after each edit: an added point is a plain TM tag binding (binding type 0).
    /// </summary>
    public partial class DbService
    {
        public async Task<bool> AddTmTechObjectBinding(TmTechObject tmTechObject, TmAddr tmAddr) =>
            await AddTmBinding(new Tob((int)tmTechObject.Scheme, (int)tmTechObject.Type, (int)tmTechObject.Object),
                tmAddr, TobBindingType.DeprecatedTmTag, 0) != Guid.Empty;

        /// <summary>Deletes the object's bindings to the binding's TM point; false when there were none.</summary>
        public async Task<bool> RemoveTmTechObjectBinding(TmTechObjectBinding binding)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = @"DELETE FROM oik_sch_bindings
                                   WHERE tob_scheme = @Scheme AND tob_type = @Type AND tob_object = @Object AND
                                         tma = @Tma AND tma_type = @TmaType";
            return await sql.DbConnection.ExecuteAsync(query, new
            {
                Scheme = (int)binding.TmTechObject.Scheme, Type = (int)binding.TmTechObject.Type, Object = (int)binding.TmTechObject.Object,
                Tma = binding.TmTag.TmAddr.ToTma(), TmaType = (int)binding.TmTag.TmAddr.Type
            }) > 0;
        }
    }
}
