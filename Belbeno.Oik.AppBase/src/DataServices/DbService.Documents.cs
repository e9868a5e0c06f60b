/*
 * Reads schemes and catalogues from the rbase tables. Each method opens its own connection and
 * disposes it on return. A lookup of a missing id gives the default value rather than throwing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;

namespace AppBaseNs.DataServices
{
    /// <summary>
    /// The legacy scheme store (rbase_scheme, rbase_catalog) the documents catalogue and manager (020)
    /// convert schemes from.
    /// </summary>
    public partial class DbService
    {
        /// <summary>
        /// Rows map positionally onto the tuple, so the SELECT's column order must stay (int,
        /// string, int); the schemes come in id order.
        /// </summary>
        public async Task<IReadOnlyCollection<(int schemeId, string name, int catId)>> GetAllRbaseSchemes()
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = "SELECT scheme_id, name, cat_id FROM rbase_scheme ORDER BY scheme_id";
            return (await sql.DbConnection.QueryAsync<(int, string, int)>(query)).ToList();
        }

        public async Task<string> GetRbaseSchemeXsde(int schemeId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = "SELECT xsde FROM rbase_scheme WHERE scheme_id = @SchemeId";
            // A missing scheme gives null.
            return await sql.DbConnection.QueryFirstOrDefaultAsync<string>(query, new { SchemeId = schemeId });
        }

        /// <summary>A sub-catalogue's name, the name of the scheme it documents, and its parent catalogue.</summary>
        public async Task<(string catalogName, string documentedSchemeName, int parentCatalogId)> GetRbaseSubCatalogInfo(int catalogId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            // coalesce turns the null parent of a top-level catalogue into 0, so 0 means no
            // parent.
            const string query = @"SELECT name, documented_scheme_name, coalesce(parent_cat_id, 0)
                                   FROM rbase_catalog WHERE cat_id = @CatalogId";
            // An unknown catalogue gives the default tuple: null names and parent 0.
            return await sql.DbConnection.QueryFirstOrDefaultAsync<(string, string, int)>(query, new { CatalogId = catalogId });
        }

        public async Task<string> GetRbaseCatalogName(int catalogId)
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            const string query = "SELECT name FROM rbase_catalog WHERE cat_id = @CatalogId";
            // An unknown catalogue gives null.
            return await sql.DbConnection.QueryFirstOrDefaultAsync<string>(query, new { CatalogId = catalogId });
        }
    }
}
