using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AppBaseNs.DataServices
{
    public partial class DbService
    {
        /// <summary>The CIM scheme documents (id, name) a launcher tile lists.</summary>
        public async Task<IReadOnlyCollection<(Guid id, string name)>> GetCimSchemes()
        {
            return await GetAllDocumentsInfoByType(DocumentType.CimScheme);
        }
    }
}
