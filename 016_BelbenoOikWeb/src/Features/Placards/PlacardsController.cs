using MediatR;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Placards;

[ApiController, Route("api/placards"), Authorize]
public class PlacardsController : ControllerBase
{
    private readonly IMediator _mediator;

    public PlacardsController(IMediator mediator)
    {
        _mediator = mediator;
    }

    [HttpGet]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryActivePlacards.Response>> GetAсtivePlacards()
        => await _mediator.Send(new QueryActivePlacards.Request());

    /// <summary>
    /// Literal "types" cannot collide with the image route, which requires an int followed by
    /// ".svg".
    /// </summary>
    [HttpGet("types")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryPlacardTypes.Response>> GetPlacardTypes()
        => await _mediator.Send(new QueryPlacardTypes.Request());

    /// <summary>
    /// The id must parse as an int and the path must end in ".svg", otherwise no action matches.
    /// </summary>
    [HttpGet("{id:int}.svg")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetPlacardContent([FromRoute]QueryPlacardImage.Request request)
    {
        var content = await _mediator.Send(request);
        // The handler returns raw SVG markup as a string; the explicit content type lets browsers
        // render it as an image.
        return Content(content, "image/svg+xml");
    }
}
