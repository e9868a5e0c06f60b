/*
 * Lists the tags from the oik_event_log_tags table, sorted by order index and then by name, and
 * returns them under the short JSON names used by the web client.
 */
using Dapper;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Events
{
    /// <summary>
    /// The tags events can be marked with (event notes), in their order.
    /// </summary>
    public class QueryTags
    {
        public class Request : IRequest<Response> { }

        public class Response
        {
            [JsonProperty("t")] public List<Dto> Tags { get; init; }

            public class Dto
            {
                [JsonProperty("id")] public Guid Id { get; init; }
                [JsonProperty("n")] public string Name { get; init; }
                [JsonProperty("o")] public int OrderIx { get; init; }
            }
        }

        public class Handler : IRequestHandler<Request, Response>
        {
            private readonly IUserService _userService;

            public Handler(IUserService userService) => _userService = userService;

            public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
            {
                // Passes false, so the query can run even while the user's TM link is down; the
                // connection is disposed when Handle returns.
                using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
                await sql.OpenAsync(cancellationToken);
                // Tags with equal order_ix fall back to their name, so the order stays stable
                // among equal indices.
                var tags = await sql.DbConnection.QueryAsync<Response.Dto>(
                    "SELECT id, name, order_ix FROM oik_event_log_tags ORDER BY order_ix, name");
                return new Response { Tags = tags.ToList() };
            }
        }
    }
}
