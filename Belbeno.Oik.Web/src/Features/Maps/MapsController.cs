/*
 * Exposes the two map queries over HTTP under api/maps, behind the Tm policy, and forwards each
 * request to MediatR.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Maps;

[ApiController]
[Route("api/maps")]
[Authorize(Policy = "Tm")]
public class MapsController : ControllerBase
{
    private readonly IMediator _mediator;

    public MapsController(IMediator mediator) => _mediator = mediator;

    [HttpGet]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryMaps.Response>> GetMaps()
        => await _mediator.Send(new QueryMaps.Request());

    /// <summary>
    /// The int route constraint means a non-numeric id never reaches QueryMap, and the route value
    /// binds into the request's Id.
    /// </summary>
    [HttpGet("{id:int}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<QueryMap.Response>> GetMap([FromRoute] QueryMap.Request request)
        => await _mediator.Send(request);
}
