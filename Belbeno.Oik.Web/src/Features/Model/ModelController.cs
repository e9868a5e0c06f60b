/*
 * Serves GET endpoints under api/model to authorized callers. Each action binds query-string
 * parameters into a request object, sends it through the mediator and returns the handler's
 * response as the result. The info and equipment-info routes share one request type and differ
 * only in the detail flag.
 */
using MediatR;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Model;

[ApiController, Route("api/model"), Authorize]
public class ModelController : ControllerBase
{
    private readonly IMediator _mediator;

    public ModelController(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// Query parameters bind into the request; a binding or validation failure yields 400 through
    /// ApiController before the handler runs.
    /// </summary>
    [HttpGet("topology")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QueryModelTopology.Response>> GetTopologyStatus([FromQuery]QueryModelTopology.Request request)
        => await _mediator.Send(request);

    /// <summary>
    /// WithDetails keeps whatever value query binding gave it, so a caller can still ask for
    /// details here.
    /// </summary>
    [HttpGet("info")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QueryModelEquipmentInfo.Response>> GetInfo([FromQuery] QueryModelEquipmentInfo.Request request)
        => await _mediator.Send(request);

    [HttpGet("equipment-info")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QueryModelEquipmentInfo.Response>> GetEquipmentInfo([FromQuery] QueryModelEquipmentInfo.Request request)
    {
        // Assigned after binding, so it overrides any WithDetails value the caller passed and this
        // route always requests details.
        request.WithDetails = true;
        return await _mediator.Send(request);
    }

    [HttpGet("terminals-status")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(502)]
    public async Task<ActionResult<QueryModelTerminalsStatus.Response>> GetTerminalsStatus([FromQuery] QueryModelTerminalsStatus.Request request)
        => await _mediator.Send(request);

    [HttpGet("topology-trace")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(502)]
    public async Task<ActionResult<QueryModelTopologyTrace.Response>> GetTopologyTrace([FromQuery] QueryModelTopologyTrace.Request request)
        => await _mediator.Send(request);
}
