using MediatR;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.PlannedCharts;

/// <summary>
/// Any authenticated user may list charts and read each one: a chart has no owner or group to
/// decide access by.
/// </summary>
[ApiController, Route("api/plan-charts"), Authorize]
public class PlannedChartsController : ControllerBase
{
    private readonly IMediator _mediator;

    public PlannedChartsController(IMediator mediator)
    {
        _mediator = mediator;
    }

    [HttpGet]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryPlannedChartsList.Response>> GetPlanCharts()
        => await _mediator.Send(new QueryPlannedChartsList.Request());

    /// <summary>
    /// The guid route constraint makes a malformed id a 404 before binding.
    /// </summary>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    public async Task<ActionResult<QueryPlannedChart.Response>> GetPlanedChart([FromRoute]QueryPlannedChart.Request request)
        => await _mediator.Send(request);
}
