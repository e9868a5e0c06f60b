/*
 * Exposes telemetry-related read and write endpoints under api/tm, and each action forwards its
 * request to MediatR and returns what the handler produces. Query and route input is bound into
 * the handler's request type, while endpoints without input build an empty request. The only state
 * is the injected mediator, so actions are independent and need no call order. The two POST
 * actions return an empty 200 once the handler finishes, instead of a handler result.
 */
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Tm;

/// <summary>
/// [ApiController] makes binding and validation failures on query or route requests return 400
/// before any handler runs. The "Tm" authorisation policy on the class applies to every action
/// below.
/// </summary>
[ApiController]
[Route("api/tm")]
[Authorize("Tm")]
public class TmController : ControllerBase
{
    /// <summary>
    /// Set once by the constructor and used by every action, which keeps the controller free of
    /// query or data logic.
    /// </summary>
    private readonly IMediator _mediator;

    public TmController(IMediator mediator)
    {
        _mediator = mediator;
    }

    [HttpGet]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QueryTm.Response>> ShowTm([FromQuery] QueryTm.Request request)
    {
        // The awaited response converts implicitly to ActionResult<T>, so a successful handler
        // result is sent as 200.
        return await _mediator.Send(request);
    }

    [HttpGet("lists")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryTmTagLists.Response>> ShowTmTagLists()
    {
        return await _mediator.Send(new QueryTmTagLists.Request());
    }

    /// <summary>
    /// The guid constraint stops a non-guid id from matching this route, so routing answers 404 and
    /// the handler is never called.
    /// </summary>
    [HttpGet("lists/{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<QueryTmTagList.Response>> GetDocument([FromRoute] QueryTmTagList.Request request)
    {
        return await _mediator.Send(request);
    }
    
    /// <summary>
    /// This policy adds to the class-level "Tm" policy, so a caller must satisfy both. The action
    /// answers with the same response type as the values route, although it binds a different
    /// request.
    /// </summary>
    [HttpGet("values-from-retro")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [Authorize(Policy = "Retro")]
    public async Task<ActionResult<QueryTmValues.Response>> ShowValuesFromRetro([FromQuery] QueryTmValuesFromRetro.Request request)
        => await _mediator.Send(request);

    /// <summary>
    /// Shares its request type with the updated route; here the bound request is sent unchanged.
    /// </summary>
    [HttpGet("named-sets/all")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QueryTmTagNamedSet.Response>> GetNamedSetsAll([FromQuery] QueryTmTagNamedSet.Request request)
        => await _mediator.Send(request);

    [HttpGet("named-sets/updated")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QueryTmTagNamedSet.Response>> GetNamedSetsUpdated([FromQuery] QueryTmTagNamedSet.Request request)
    {
        // Overwrites whatever the query supplied, so this route always asks the handler for
        // updated sets only.
        request.OnlyUpdated = true;
        return await _mediator.Send(request);
    }

    [HttpPost("named-sets/create")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> CreateNamedSet([FromBody] CommandTmTagNamedSet.Request request)
    {
        // Whatever the handler returns is discarded; once the send completes the action answers
        // 200 with no body.
        await _mediator.Send(request);
        return Ok();
    }

    [HttpPost("named-sets/delete")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> DeleteNamedSet([FromBody] CommandTmTagNamedSet.Request request)
    {
        // A fresh request is built from only Name and TmType, so any other fields in the posted
        // body reach the handler as their defaults. Create and delete send the same request type.
        await _mediator.Send(new CommandTmTagNamedSet.Request { Name = request.Name, TmType = request.TmType });
        return Ok();
    }

    /// <summary>
    /// Nothing is bound from the caller, so only 200 is declared.
    /// </summary>
    [HttpGet("blocked-events")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryTmTagsWithBlockedEvents.Response>> GetTagsWithBlockedEvents()
        => await _mediator.Send(new QueryTmTagsWithBlockedEvents.Request());

    [HttpGet("info")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QueryTmInfo.Response>> ShowInfo([FromQuery] QueryTmInfo.Request request)
    {
        return await _mediator.Send(request);
    }
    
    [HttpGet("values")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QueryTmValues.Response>> ShowValues([FromQuery] QueryTmValues.Request request)
    {
        // Same response type as the values-from-retro route, but this one needs only the
        // class-level policy.
        return await _mediator.Send(request);
    }
    
    [HttpGet("classes/status")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryTmClassesStatus.Response>> GetStatusClasses()
    {
        // Endpoints without input build an empty request themselves, since nothing is bound from
        // the query.
        return await _mediator.Send(new QueryTmClassesStatus.Request());
    }
    
    [HttpGet("classes/analog")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryTmClassesAnalog.Response>> GetAnalogClasses()
    {
        return await _mediator.Send(new QueryTmClassesAnalog.Request());
    }
    
    [HttpGet("lookup/status")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryTmStatusLookup.Response>> GetTmStatusLookup([FromQuery] QueryTmStatusLookup.Request request)
    {
        // Unlike most query-bound actions here, only 200 is declared, although failed binding
        // still answers 400 under [ApiController].
        return await _mediator.Send(request);
    }
    
    [HttpGet("lookup/analog")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryTmAnalogLookup.Response>> GetTmAnalogLookup([FromQuery] QueryTmAnalogLookup.Request request)
    {
        return await _mediator.Send(request);
    }
    
    /// <summary>
    /// The 400 here comes from query validation; the handler itself only returns the response.
    /// </summary>
    [HttpGet("alarms")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<QueryTmAnalogAlarms.Response>> GetTmAnalogAlarms([FromQuery] QueryTmAnalogAlarms.Request request)
    {
        return await _mediator.Send(request);
    }
}
