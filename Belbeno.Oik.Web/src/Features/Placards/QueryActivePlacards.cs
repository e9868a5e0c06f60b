/*
 * Returns every active placard, newest first, together with the name of its type and the document
 * of the scheme it is placed on. Handle opens a connection for the current user's infrastructure
 * and runs a single query. Dapper fills one Dto per row, and the connection is disposed when
 * Handle returns. The request carries no filter, so every active placard is returned each time.
 */
using Dapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Placards;

public class QueryActivePlacards
{
    public class Request : IRequest<Response>
    {
    }

    public class Response
    {
        [JsonProperty("pl")]
        public List<Dto> Placards { get; init; }


        /// <summary>
        /// One active placard row. The short JSON names are the wire format the client reads, so
        /// renaming a property does not change the output, but editing a JsonProperty does.
        /// </summary>
        public class Dto
        {
            [JsonProperty("id")]
            public Guid Id { get; set; }
            
            [JsonProperty("typId")]
            public int TypeId { get; set; }
            
            [JsonProperty("typN")]
            public string TypeName { get; set; }
            
            [JsonProperty("t")]
            public DateTime CreatedTime { get; set; }
            
            [JsonProperty("u")]
            public string Operator { get; set; }
            
            [JsonProperty("idx")]
            public int? Index { get; set; }
            
            [JsonProperty("comm")]
            public string Comment { get; set; }
            
            [JsonProperty("schId")]
            public Guid LocationSchemeId { get; set; }
            
            [JsonProperty("schN")]
            public string LocationScheme { get; set; }
            
            /// <summary>
            /// The number of the object the placard is attached to, read from the tob_object
            /// column.
            /// </summary>
            [JsonProperty("objId")]
            public int TobObject { get; set; }
        }
    }
    
    public class Handler : IRequestHandler<Request, Response>
    {
        private readonly IUserService _userService;

        public Handler(IUserService userService)
        {
            _userService = userService;
        }

        public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
        {
            var infrastructure = _userService.GetCurrentUserInfrastructure();
            
            using ICommonOikSqlConnection sql = infrastructure.CreateOikSqlConnection();
            
            await sql.OpenAsync(cancellationToken);
     
            // Dapper fills the Dto by column name, so these aliases must keep matching the Dto
            // properties. The scheme document is found in two steps: the placard's tob_scheme
            // leads to an oik_doc_scheme row, whose id is the id of the oik_doc row. Because all
            // joins are LEFT joins, a placard without a matching type or scheme is still returned,
            // with a null type name and a null scheme name.
            const string query = @"SELECT pl.id, pl.type_id, pl.created_time, pl.operator, pl.index, pl.comment, pl.tob_object,
                                     t.name AS type_name,
                                     doc.id AS location_scheme_id, doc.name AS location_scheme
                              FROM oik_placards_active AS pl
                                LEFT JOIN oik_placards_types AS t ON t.id = pl.type_id
                                LEFT JOIN oik_doc_scheme AS sch ON sch.scheme_id = pl.tob_scheme
                                LEFT JOIN oik_doc AS doc ON doc.id = sch.id
                              ORDER BY pl.created_time DESC";
        
            var result = await sql.DbConnection.QueryAsync<Response.Dto>(query);

            return new Response
            {
                Placards = result.ToList(),
            };
        }
    }
}
