/*
 * Serves retro data under api/retro: each GET binds its query string to a MediatR request and
 * returns the handler's response, with the Retro policy guarding both actions.
 */
using MediatR;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Retro;

[ApiController, Route("api/retro"), Authorize("Retro")]
public class RetroController : ControllerBase
{
    private readonly IMediator _mediator;

    public RetroController(IMediator mediator)
    {
        _mediator = mediator;
    }

    [HttpGet]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QueryRetro.Response>> GetRetro([FromQuery] QueryRetro.Request request)
        => await _mediator.Send(request);

    /// <summary>
    /// The today route binds a different request type from the root GET, so its query parameters
    /// follow QueryPdcRetro.
    /// </summary>
    [HttpGet("today")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QueryPdcRetro.Response>> GetTodayRetro([FromQuery] QueryPdcRetro.Request request)
        => await _mediator.Send(request);
}
