/*
 * Returns every row of oik_sch_customizations, ordered by id, as a list of customization id,
 * value, voltage level and colour. It reads through the current user's SQL connection, and Dapper
 * maps each row onto a Dto by column name. There is no filter or paging, so the whole table is
 * sent in one response.
 */
using AutoMapper;
using Dapper;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Settings;

/// <summary>
/// The colours a scheme gives to dispatch responsibilities and voltage levels.
/// </summary>
public class QuerySchemeCustomizations
{
    public class Request : IRequest<Response>
    {
    }

    public class Response
    {
        [JsonProperty("c")]
        public List<Dto> Customizations { get; init; }

        /// <summary>
        /// Value, VoltageLevel and Color are strings as stored.
        /// </summary>
        public class Dto
        {
            [JsonProperty("id")]
            public int CustomizationId { get; init; }
            [JsonProperty("v")]
            public string Value { get; init; }
            [JsonProperty("vl")]
            public string VoltageLevel { get; init; }
            [JsonProperty("col")]
            public string Color { get; init; }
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
            // The id column only sets the order and is not selected, so the client never sees it.
            var rows = await sql.DbConnection.QueryAsync<Response.Dto>(
                "SELECT customization_id, value, voltage_level, color FROM oik_sch_customizations ORDER BY id");
            // An empty table gives an empty list, not null.
            return new Response { Customizations = rows.ToList() };
        }
    }
}
