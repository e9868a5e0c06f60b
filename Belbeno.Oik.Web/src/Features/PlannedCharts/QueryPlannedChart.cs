/*
 * Returns the settings of one planned chart, looked up by its identifier. Handle runs a query
 * whose column names match the Response properties, so Dapper fills Response directly with no
 * intermediate Dto. A missing chart ends in NotFoundException rather than an empty response.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.PlannedCharts;

public class QueryPlannedChart
{
    public class Request : IRequest<Response>
    {
        public Guid Id { get; init; }
    }
    
    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // For a Guid, NotEmpty rejects Guid.Empty, so an id left unset by the caller fails
            // here.
            RuleFor(q => q.Id).NotNull().NotEmpty();
        }
    }

    /// <summary>
    /// This type is both the JSON body and the Dapper target, so a new property needs a matching
    /// column in the query below.
    /// </summary>
    public class Response
    {
        [JsonProperty("n")]
        public string Name { get; init; }
        
        [JsonProperty("p")]
        public int PlanTma { get; init; }
        
        [JsonProperty("f")]
        public int FactTma { get; init; }
        
        [JsonProperty("stp")]
        public float PlanStep { get; init; }
        
        [JsonProperty("fmu")]
        public float FaultMarginUpper { get; init; }
        
        [JsonProperty("fml")]
        public float FaultMarginLower { get; init; }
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
     
            // object_name is aliased to name so that it fills Name, and Dapper reads the remaining
            // snake_case columns into the matching properties.
            const string query = "SELECT pc.object_name AS name, pc.plan_tma, pc.fact_tma, " +
                                 "pc.plan_step, pc.fault_margin_upper, pc.fault_margin_lower " +
                                 "FROM oik_plan_charts AS pc " +
                                 "WHERE pc.id = @Id";

            var parameters = new
            {
                Id = request.Id
            };
        
            var result = await sql.DbConnection.QueryFirstOrDefaultAsync<Response>(query, parameters);
            
            // No row for the id gives null here, and the not-found exception is thrown so that the
            // caller never receives an empty chart.
            if (result == null)
            {
                throw new NotFoundException();
            }

            return result;
        }
    }
}
