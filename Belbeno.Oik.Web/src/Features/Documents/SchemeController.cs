/*
 * Maps authorized routes under api/scheme onto MediatR requests. Each action binds a request from
 * the route or query and returns the handler's result; the only logic here is choosing which
 * request to send. Constraints such as guid and int reject malformed segments before any handler
 * runs.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Documents;

[ApiController]
[Route("api/scheme")]
[Authorize]
public class SchemeController: ControllerBase
{
    private readonly IMediator _mediator;

    public SchemeController(IMediator mediator)
    {
        _mediator = mediator;
    }


    /// <summary>
    /// The .json suffix is a literal part of the template, so the id must be followed by .json, and
    /// a non-GUID id never matches this route.
    /// </summary>
    [HttpGet("{id:guid}.json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetScheme([FromRoute] QueryScheme.Request request)
    {
        var content = await _mediator.Send(request);
        // The handler yields a ready string, which Content writes unchanged as the body with a
        // JSON content type rather than passing it through the output formatter.
        return Content(content, "application/json");
    }

    [HttpGet("{id:guid}/model-id")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<int>> GetSchemeId([FromRoute] QuerySchemeId.Request request) =>
        await _mediator.Send(request);

    [HttpGet("{id:guid}/bindings")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    public async Task<ActionResult<QuerySchemeBindings.Response>> GetSchemeBindings(
        [FromRoute] QuerySchemeBindings.Request request)
        => await _mediator.Send(request);

    /// <summary>
    /// The trailing int segment is optional: when present it must parse as an integer or the route
    /// doesn't match, and when absent routing leaves that request property unset.
    /// </summary>
    [HttpGet("{id:guid}/placards/{usesParentBindings:int?}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    public async Task<ActionResult<QuerySchemePlacards.Response>> GetSchemePlacards(
        [FromRoute] QuerySchemePlacards.Request request)
        => await _mediator.Send(request);

    /// <summary>
    /// Path form of the status search; FindSchemes below sends the same request type from the query
    /// string.
    /// </summary>
    [HttpGet("find/s/{status}")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryFindSchemesByTmStatus.Response>> FindSchemesByTmStatus(
        [FromRoute] QueryFindSchemesByTmStatus.Request request)
        => await _mediator.Send(request);

    [HttpGet("find/a/{analog}")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryFindSchemesByTmAnalog.Response>> FindSchemesByTmAnalog(
        [FromRoute] QueryFindSchemesByTmAnalog.Request request)
        => await _mediator.Send(request);

    [HttpGet("{id:guid}/info")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<QuerySchemeInfo.Response>> GetSchemeInfo([FromRoute] QuerySchemeInfo.Request request)
        => await _mediator.Send(request);

    [HttpGet("{id:guid}/permitted-grounds/{usesParentBindings:int?}")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QuerySchemePermittedGrounds.Response>> GetSchemePermittedGrounds(
        [FromRoute] QuerySchemePermittedGrounds.Request request)
        => await _mediator.Send(request);

    /// <summary>
    /// The schemes that show a status or an analog, by the tag's short address in the query.
    /// </summary>
    [HttpGet("find")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> FindSchemes([FromQuery(Name = "s")] string status, [FromQuery(Name = "a")] string analog)
    {
        // Status wins over analog: with ?s=X&a=Y only the status search runs, and when both are
        // missing or empty the result is 400.
        if (!string.IsNullOrEmpty(status))
            return Ok(await _mediator.Send(new QueryFindSchemesByTmStatus.Request { Status = status }));
        if (!string.IsNullOrEmpty(analog))
            return Ok(await _mediator.Send(new QueryFindSchemesByTmAnalog.Request { Analog = analog }));
        return BadRequest();
    }
}
