/*
 * Resolves a comma-separated list of CIM equipment ids into one entry each, in request order. The
 * handler parses the ids and sends them as an array, which the SQL unnests with ordinality and
 * right-joins to oik_cim_equipment, so every requested id produces a row, matched or not. With
 * details off, only names are returned. With details on, each row's tmlink is parsed as a status
 * address, and when that succeeds the status name is fetched through the data API, one call per
 * such row.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Model;

/// <summary>
/// The model's equipment by CIM id, in the order asked (an unknown id gives an empty entry): its
/// name, its kind on the schemes and the status it is linked to (with the status's name when the
/// link is a status address). Without details, the names alone (model info).
/// </summary>
public class QueryModelEquipmentInfo
{
    public class Request : IRequest<Response>
    {
        /// <summary>Comma-joined CIM ids.</summary>
        [FromQuery(Name = "ids")]
        public string Ids { get; init; }

        /// <summary>Set by the route: kind and linked status too.</summary>
        [Microsoft.AspNetCore.Mvc.ModelBinding.BindNever]
        public bool WithDetails { get; set; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Ids).NotNull().NotEmpty();
        }
    }

    public class Response
    {
        [JsonProperty("i")]
        public List<Dto> Info { get; init; }

        public class Dto
        {
            [JsonProperty("n")]
            public string Name { get; init; }
            [JsonProperty("typ", NullValueHandling = NullValueHandling.Ignore)]
            public int? TobType { get; init; }
            [JsonProperty("tma", NullValueHandling = NullValueHandling.Ignore)]
            public string TmStatusAddr { get; init; }
            [JsonProperty("tmn", NullValueHandling = NullValueHandling.Ignore)]
            public string TmStatusName { get; init; }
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
            // Empty pieces are dropped and the rest are trimmed, so "a, ,b" gives two ids. Any
            // piece that is not a Guid aborts the whole request with TobParserException.
            var ids = request.Ids.Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => Guid.TryParse(s.Trim(), out var id) ? id : throw new Infrastructure.Models.TobParserException(s))
                .ToArray();
            var infrastructure = _userService.GetCurrentUserInfrastructure(request.WithDetails);
            using var sql = infrastructure.CreateOikSqlConnection();
            await sql.OpenAsync(cancellationToken);
            // Duplicate ids give duplicate entries, since each unnested element is its own row,
            // and an unknown id leaves the equipment columns null.
            const string query = @"SELECT e.name, e.scheme_item_type, e.tmlink
                                   FROM oik_cim_equipment AS e
                                     RIGHT JOIN UNNEST(@Ids) WITH ORDINALITY t (id, i) ON e.id = t.id
                                   ORDER BY t.i";
            var rows = (await sql.DbConnection.QueryAsync<(string Name, int? SchemeItemType, string TmLink)>(query, new { Ids = ids })).ToList();
            var info = new List<Response.Dto>();
            foreach (var row in rows)
            {
                if (!request.WithDetails)
                {
                    // A null name from an unmatched row is sent as an empty string.
                    info.Add(new Response.Dto { Name = row.Name ?? string.Empty });
                    continue;
                }
                string statusName = null;
                // A link that does not parse as a status address keeps statusName null, which the
                // ignore-null setting then leaves out of the JSON, while tma still carries the raw
                // link.
                if (TmAddr.TryParse(row.TmLink, out var addr, TmType.Status))
                {
                    var status = new TmStatus(addr);
                    // The status object is built from the address alone, and this call fills it in
                    // before its name is read.
                    await infrastructure.OikDataApi.UpdateTagPropertiesAndClassData(status);
                    statusName = status.Name;
                }
                info.Add(new Response.Dto
                {
                    Name = row.Name ?? string.Empty,
                    TobType = row.SchemeItemType ?? 0,
                    TmStatusAddr = row.TmLink,
                    TmStatusName = statusName
                });
            }
            return new Response { Info = info };
        }
    }
}
