/*
 * Exposes two authorized GET endpoints under api/alerts; each builds an empty request, sends it
 * through MediatR and returns the handler's response unchanged.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Alerts;

[ApiController]
[Route("api/alerts")]
[Authorize]
public class AlertsController: ControllerBase
{
    private readonly IMediator _mediator;

    public AlertsController(IMediator mediator)
    {
        _mediator = mediator;
    }


    [HttpGet]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryAlerts.Response>> GetAlerts()
        => await _mediator.Send(new QueryAlerts.Request());

    /// <summary>
    /// Same pattern as the list route; only the request type differs.
    /// </summary>
    [HttpGet("digest")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryAlertsDigest.Response>> GetAlertsDigest()
        => await _mediator.Send(new QueryAlertsDigest.Request());
}
