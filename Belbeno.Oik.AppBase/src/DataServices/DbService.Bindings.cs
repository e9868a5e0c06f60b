using System.Threading.Tasks;
using Dapper;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// Scheme bindings (oik_sch_bindings) the conversion of Modus bindings writes and clears
    /// (documents catalogue and manager, 020; scheme document, 021).
    /// </summary>
    public partial class DbService
    {
        /// <summary>A jump to another element ("Переход на другой элемент") with its name and link.</summary>
        public Task<System.Guid> AddHyperlinkBinding(Tob tob, string name, string value) =>
            AddSchemeBinding(tob, TobBindingType.Hyperlink, null, null, name, value, null, 0);

        /// <summary>
        /// Deletes the scheme's main signal, measurement and integral measurement bindings, its links
        /// to model elements and its jumps to other elements; gives how many there were.
        /// </summary>
        public async Task<int> DeleteSchemeMainParentLinksBindings(int schemeId)
        {
            ValidateAndThrow(DbValidationAction.Delete);

            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = @"DELETE FROM oik_sch_bindings
                                   WHERE tob_scheme = @SchemeId AND binding_type = ANY(@Types)";
            var types = new[]
            {
                (int)TobBindingType.MainTmStatus, (int)TobBindingType.MainTmAnalog, (int)TobBindingType.MainTmAccum,
                (int)TobBindingType.ParentTob, (int)TobBindingType.Hyperlink
            };
            return await sql.DbConnection.ExecuteAsync(query, new { SchemeId = schemeId, Types = types });
        }
    }
}
