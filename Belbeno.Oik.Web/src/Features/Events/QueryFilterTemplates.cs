/*
 * Reads the saved event-archive filter templates from oik_itembyguid_withname, keeping only rows
 * of the archive content type. It returns each template's name with its JSON as text, ordered by
 * orderix and then by name.
 */
using Dapper;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Events
{
    /// <summary>
    /// The saved filters of the events archive (the desktop client's archive templates), in their order.
    /// </summary>
    public class QueryFilterTemplates
    {
        /// <summary>The content type of oik_itembyguid_withname holding archive filter templates.</summary>
        public const short ArchiveEventsFilterTemplate = 4;

        public class Request : IRequest<Response> { }

        public class Response
        {
            [JsonProperty("t")] public List<Dto> Templates { get; init; }

            public class Dto
            {
                [JsonProperty("n")] public string Name { get; init; }
                [JsonProperty("j")] public string Json1 { get; init; }
            }
        }

        public class Handler : IRequestHandler<Request, Response>
        {
            private readonly IUserService _userService;

            public Handler(IUserService userService) => _userService = userService;

            public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
            {
                using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
                await sql.OpenAsync(cancellationToken);
                // json1 is cast to text so it maps onto the string Json1, and rows with equal
                // orderix fall back to alphabetical order by name.
                var templates = await sql.DbConnection.QueryAsync<Response.Dto>(
                    "SELECT name, json1::text AS json1 FROM oik_itembyguid_withname WHERE contenttype = @Scope ORDER BY orderix, name",
                    new { Scope = ArchiveEventsFilterTemplate });
                // An absence of matching rows gives an empty list, not an error.
                return new Response { Templates = templates.ToList() };
            }
        }
    }
}
