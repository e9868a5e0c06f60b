/*
 * Resolves a Telerik report name to a report definition stored in the database. The name must be a
 * GUID. The resolver opens a new connection and reads the content bytes of the oik_doc_report row
 * with that id. It decodes them as UTF-8 XML and replaces every occurrence of localOik with the
 * connection string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dapper;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Reporting;
using Telerik.Reporting.Services;

namespace Belbeno.Oik.Web.Infrastructure.Services
{
    public class TelerikReportSourceResolver : IReportSourceResolver
    {
        private readonly ICommonInfrastructure _infr;

        public TelerikReportSourceResolver(ICommonInfrastructure infr)
        {
            _infr = infr;
        }

        public ReportSource Resolve(
            string report,
            OperationOrigin operationOrigin,
            IDictionary<string, object> currentParameterValues)
        {
            // A name that is not a GUID and a missing or empty content column both end in an
            // ArgumentException with no message.
            if (!Guid.TryParse(report, out var id))
            {
                throw new ArgumentException();
            }

            using (var connection = _infr.CreateOikSqlConnection())
            {
                // Taken before opening: an open connection no longer shows its password.
                var connectionString = connection.DbConnection.ConnectionString;
                connection.Open();
                var content = connection.DbConnection.QueryFirstOrDefault<byte[]>(
                    "SELECT content FROM oik_doc_report WHERE id = @Id",
                    new { Id = id });

                if (content == null || content.Length == 0)
                {
                    throw new ArgumentException();
                }

                return new XmlReportSource
                {
                    Xml = Encoding.UTF8
                        .GetString(content)
                        .Replace("localOik", connectionString)
                };
            }
        }
    }
}
