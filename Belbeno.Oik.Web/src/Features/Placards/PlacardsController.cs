/*
 * Serves placard endpoints under api/placards by turning each HTTP call into a MediatR request.
 * Reads go straight to the mediator. The four write actions also require the Tm policy and pass
 * through SendCommand, which checks the injected SecurityConfig before anything is sent.
 */
using Belbeno.Oik.Web.Shared.Models;
using MediatR;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Placards;

/// <summary>
/// Authorize on the class makes every action need an authenticated user, and the Tm policy on the
/// write actions is checked in addition to this.
/// </summary>
[ApiController, Route("api/placards"), Authorize]
public class PlacardsController : ControllerBase
{
    private readonly IMediator _mediator;
    private readonly SecurityConfig _securityConfig;

    public PlacardsController(IMediator mediator, SecurityConfig securityConfig)
    {
        _mediator = mediator;
        _securityConfig = securityConfig;
    }

    [HttpGet]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryActivePlacards.Response>> GetAсtivePlacards()
        => await _mediator.Send(new QueryActivePlacards.Request());

    [HttpGet("types")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryPlacardTypes.Response>> GetPlacardTypes()
        => await _mediator.Send(new QueryPlacardTypes.Request());

    /// <summary>
    /// The int constraint and the .svg suffix are part of the route, so a path such as 7.svg binds
    /// id 7, while a non-numeric id matches no route.
    /// </summary>
    [HttpGet("{id:int}.svg")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetPlacardContent([FromRoute]QueryPlacardImage.Request request)
    {
        var content = await _mediator.Send(request);
        // The handler's string is returned as the body with the SVG media type rather than
        // serialized as JSON.
        return Content(content, "image/svg+xml");
    }

    /// <summary>
    /// Whether a placard of the type already has the index.
    /// </summary>
    [HttpGet("is-index-taken")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryPlacardIndexTaken.Response>> IsIndexTaken([FromQuery] QueryPlacardIndexTaken.Request request)
        => await _mediator.Send(request);

    /// <summary>
    /// Placards are blockings: like the commands, they need anonymous mode off and AllowCommands on.
    /// </summary>
    [HttpPost("add")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "Tm")]
    public Task<ActionResult> Add([FromBody] CommandAddPlacard.Request request) => SendCommand(request);

    [HttpPost("update")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [Authorize(Policy = "Tm")]
    public Task<ActionResult> Update([FromBody] CommandUpdatePlacard.Request request) => SendCommand(request);

    [HttpPost("move")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [Authorize(Policy = "Tm")]
    public Task<ActionResult> Move([FromBody] CommandMovePlacard.Request request) => SendCommand(request);

    [HttpPost("remove")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [Authorize(Policy = "Tm")]
    public Task<ActionResult> Remove([FromBody] CommandRemovePlacard.Request request) => SendCommand(request);

    private async Task<ActionResult> SendCommand(IRequest request)
    {
        // Both flags must allow it: AllowAnonymous false with AllowCommands true sends the
        // command, while AllowAnonymous true forbids even when AllowCommands is true.
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // The command is sent only after the check passes, and the reply carries no body, so
        // success is an empty 200.
        await _mediator.Send(request);
        return Ok();
    }
}
