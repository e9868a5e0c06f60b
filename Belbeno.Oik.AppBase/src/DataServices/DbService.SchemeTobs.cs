/*
 * Maps each (type, object) of one scheme to its model name and skips rows without a name. When a
 * pair appears more than once, only the first row returned is kept: two rows for (3, 12) named A,
 * then B, give A.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;

namespace AppBaseNs.DataServices
{
    public partial class DbService
    {
        /// <summary>The names the model (oik_tob) gives the objects of a scheme, by (type, object).</summary>
        public async Task<Dictionary<(int type, int obj), string>> GetSchemeTobNames(int schemeId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = "SELECT tob_type, tob_object, name FROM oik_tob WHERE tob_scheme = @SchemeId AND name IS NOT NULL";
            var rows = await sql.DbConnection.QueryAsync<(int type, int obj, string name)>(query, new { SchemeId = schemeId });
            return rows.GroupBy(r => (r.type, r.obj)).ToDictionary(g => g.Key, g => g.First().name);
        }
    }
}
