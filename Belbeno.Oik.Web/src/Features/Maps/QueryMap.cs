/*
 * Loads one map's view settings from oik_map by id. The query fills an unset zoom, zoom range or
 * source with a default in SQL, and Dapper maps the aliased columns onto the response.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Maps;

/// <summary>
/// One map's view: centre, zoom and its range, and the tile source. Unset values take the desktop
/// client's defaults (zoom 12, range 9 to 18, source 0); a map that is not there is 404.
/// </summary>
public class QueryMap
{
    public class Request : IRequest<Response>
    {
        public int Id { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // NotEmpty on an int rejects 0, so map id 0 fails validation before any query runs.
            RuleFor(q => q.Id).NotEmpty();
        }
    }

    public class Response
    {
        [JsonProperty("id")] public int MapId { get; init; }
        [JsonProperty("src")] public int SourceId { get; init; }
        [JsonProperty("zMin")] public int ZoomMin { get; init; }
        [JsonProperty("zMax")] public int ZoomMax { get; init; }
        [JsonProperty("z")] public int Zoom { get; init; }
        [JsonProperty("lat")] public double CenterLatitude { get; init; }
        [JsonProperty("lon")] public double CenterLongitude { get; init; }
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
            // COALESCE fills only nulls: a stored zoommin of 5 stays 5, while a null one becomes
            // 9. The centre coordinates get no default.
            const string query =
                @"SELECT mapid AS map_id, COALESCE(sourceid, 0) AS source_id, COALESCE(zoommin, 9) AS zoom_min,
                         COALESCE(zoommax, 18) AS zoom_max, COALESCE(zoom, 12) AS zoom,
                         centerlatitude AS center_latitude, centerlongitude AS center_longitude
                  FROM oik_map WHERE mapid = @Id";
            // With no row, QueryFirstOrDefault returns null for this class, and the
            // null-coalescing throw turns that into 404.
            return await sql.DbConnection.QueryFirstOrDefaultAsync<Response>(query, new { request.Id })
                   ?? throw new NotFoundException();
        }
    }
}
