using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;

namespace AppBaseNs.DataServices
{
    public partial class DbService
    {
        /// <summary>
        /// The scheme catalogue (021) from the legacy scheme store: the catalogues (rbase_catalog) as
        /// folders holding their sub-catalogues and schemes (rbase_scheme), by name; the top-level
        /// ones first in the list.
        /// </summary>
        public async Task<List<SchemeCatalogItemDto>> GetCatalog()
        {
            using var sql = _infr.CreateOikSqlConnection();
            await sql.OpenAsync();
            var folders = (await sql.DbConnection.QueryAsync<SchemeFolderDto>(
                "SELECT cat_id AS Id, name AS Name, coalesce(parent_cat_id, 0) AS ParentId FROM rbase_catalog ORDER BY name")).ToList();
            var files = (await sql.DbConnection.QueryAsync<SchemeFileDto>(
                "SELECT scheme_id AS Id, name AS Name, coalesce(cat_id, 0) AS ParentId FROM rbase_scheme ORDER BY name")).ToList();

            var byId = folders.ToDictionary(f => f.Id);
            folders.ForEach(f => f.Children = new List<SchemeCatalogItemDto>());
            var roots = new List<SchemeCatalogItemDto>();
            foreach (var item in folders.Cast<SchemeCatalogItemDto>().Concat(files))
            {
                if (item.ParentId != item.Id && byId.TryGetValue(item.ParentId, out var parent))
                    parent.Children.Add(item);
                else
                    roots.Add(item);
            }
            return roots;
        }
    }
}
