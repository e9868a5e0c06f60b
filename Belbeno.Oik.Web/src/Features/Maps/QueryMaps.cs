/*
 * Lists every map id in oik_map in ascending order, each wrapped in its own object so the JSON has
 * one entry per map.
 */
using Dapper;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Maps;

/// <summary>
/// The maps there are, by id (the database names none).
/// </summary>
public class QueryMaps
{
    public class Request : IRequest<Response>
    {
    }

    public class Response
    {
        [JsonProperty("m")]
        public List<Dto> Maps { get; init; }

        public class Dto
        {
            [JsonProperty("id")]
            public int Id { get; init; }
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
            using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
            await sql.OpenAsync(cancellationToken);
            // Only the ids are read, so the list carries no view settings; those come from
            // QueryMap, one id at a time. An empty table gives an empty list.
            var ids = await sql.DbConnection.QueryAsync<int>("SELECT mapid FROM oik_map ORDER BY mapid");
            return new Response { Maps = ids.Select(id => new Response.Dto { Id = id }).ToList() };
        }
    }
}
