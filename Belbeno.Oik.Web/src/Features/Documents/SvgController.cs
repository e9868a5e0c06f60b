/*
 * Serves SVG markup by GUID id: the route binds a request, MediatR returns the markup, and the
 * action wraps it in a response.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Documents;

[ApiController]
[Route("api/svg")]
[Authorize]
public class SvgController : ControllerBase
{
    private readonly IMediator _mediator;

    public SvgController(IMediator mediator)
    {
        _mediator = mediator;
    }


    [HttpGet("{id:guid}.svg")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetSvgContent([FromRoute] QuerySvgContent.Request request)
    {
        var content = await _mediator.Send(request);
        // The handler's string goes out unchanged as the body, labelled image/svg+xml.
        return Content(content, "image/svg+xml");
    }
}
