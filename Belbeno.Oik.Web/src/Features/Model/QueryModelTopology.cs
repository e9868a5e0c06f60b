/*
 * Looks up a topology status for each object in a list and returns the statuses in the same order
 * as the list. Handle parses the request's object list, sends the objects' CIM identifiers to the
 * database as one array and reads back one nullable status per array element. GetTmTopologyState
 * then turns each status into a TmTopologyState value. The database connection is opened here and
 * disposed when Handle returns.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Model;

public class QueryModelTopology
{
    public class Request : IRequest<Response>
    {
        [FromQuery(Name = "tobs")]
        public string Tobs { get; init; }
    }

    public class RequestValidator : FluentValidation.AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // FluentValidation's NotEmpty also rejects an empty or whitespace-only object list
            // string, so a request needs at least some text to parse.
            RuleFor(q => q.Tobs).NotNull().NotEmpty();
        }
    }

    public class Response
    {
        [JsonProperty("topo")]
        public List<TmTopologyState> TopologyStatuses { get; init; }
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
            
            // The list is materialized once so that the identifier array below and the result rows
            // match element for element.
            var tobs = TmTobsParser.ParseTobList(request.Tobs).ToList();
            
            using var sql = infrastructure.CreateOikSqlConnection();
            await sql.OpenAsync(cancellationToken);

            // UNNEST WITH ORDINALITY numbers each identifier by its array position, and the RIGHT
            // JOIN keeps every identifier even when the topology table has no row for it, so the
            // output has one row per input in input order. For example, for ids A, B and C where
            // only B has status 1, the rows are NULL, 1, NULL. A duplicated id gives a duplicated
            // row.
            const string query = @"SELECT status
                              FROM oik_cim_topology
                                RIGHT JOIN UNNEST(@IdsArray) WITH ORDINALITY t (id,i)
                                  ON oik_cim_topology.id = t.id
                              ORDER BY t.i";
            
            var parameters = new
            {
                IdsArray = tobs.Select(tob => tob.CimGuid).ToArray(),
            };

            var result = await sql.DbConnection.QueryAsync<int?>(query, parameters);
            
            return new Response
            {
                TopologyStatuses = result.Select(GetTmTopologyState).ToList(),
            };
        }

        /// <summary>
        /// A missing row (NULL) and any status other than 0, 1 or 2 both give None. With the
        /// example above, the response is None, OpenBkY, None.
        /// </summary>
        private static TmTopologyState GetTmTopologyState(int? status)
        {
            return status switch
            {
                1 => TmTopologyState.OpenBkY,
                2 => TmTopologyState.OpenSgbkP,
                0 => TmTopologyState.Closed,
                _ => TmTopologyState.None,
            };
        }
    }
}
