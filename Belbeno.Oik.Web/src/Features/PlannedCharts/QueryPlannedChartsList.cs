/*
 * Lists the id and name of every planned chart. Handle runs one query over the chart table, maps
 * each row to a Dto and wraps the list in the response. The query has no ORDER BY, so the list
 * comes back in whatever order the database returns it.
 */
using Dapper;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.PlannedCharts;

public class QueryPlannedChartsList
{
    public class Request : IRequest<Response>
    {
        
    }

    public class Response
    {
        /// <summary>
        /// The JSON key "pc" is what the client reads, whatever the property is called.
        /// </summary>
        [JsonProperty("pc")]
        public List<Dto> PlanedCharts { get; init; }


        public class Dto
        {
            [JsonProperty("id")]
            public Guid Id { get; set; }
            
            [JsonProperty("n")]
            public string Name { get; set; }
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
     
            // object_name is aliased to name to fill Dto.Name, and its id can be passed to
            // QueryPlannedChart to load that chart's settings.
            const string query = "SELECT pc.id, pc.object_name AS name FROM oik_plan_charts AS pc";
            
            var result = await sql.DbConnection.QueryAsync<Response.Dto>(query);

            return new Response
            {
                PlanedCharts = result.ToList(),
            };
        }
    }
}
