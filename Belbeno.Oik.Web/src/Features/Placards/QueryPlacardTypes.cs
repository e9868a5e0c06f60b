/*
 * Lists every placard type, ordered by id, with its name, action and raw icon bytes. Handle opens
 * a connection for the current user's infrastructure and runs one query. Dapper maps each row onto
 * a Dto.
 */
using Dapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Placards;

public class QueryPlacardTypes
{
    public class Request : IRequest<Response>
    {
    }

    public class Response
    {
        [JsonProperty("pl")]
        public List<Dto> Placards { get; init; }


        /// <summary>
        /// This Dto has no JsonProperty names, unlike the active placard Dto, so its properties are
        /// serialized under the names the configured serializer gives them.
        /// </summary>
        public class Dto
        {
            public int Id { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Dapper reads the action column into the TmPlacardAction enum.
            /// </summary>
            public TmPlacardAction Action { get; set; }
            /// <summary>
            /// These are the full icon bytes. QueryPlacardImage returns the same column for a
            /// single type, decoded as text.
            /// </summary>
            public byte[] Icon { get; set; }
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
     
            const string query = @"SELECT id, name, action, icon
                              FROM oik_placards_types
                              ORDER BY id";
        
            var result = await sql.DbConnection.QueryAsync<Response.Dto>(query);

            return new Response
            {
                Placards = result.ToList(),
            };
        }
    }
}
