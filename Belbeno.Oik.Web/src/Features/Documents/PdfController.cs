/*
 * Serves a document as a PDF at api/pdf/{id}.pdf: the route-bound request goes to MediatR, and the
 * byte array it yields is returned as file content.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using static Belbeno.Oik.Web.Features.Documents.QueryPdfContent;

namespace Belbeno.Oik.Web.Features.Documents
{
    [ApiController]
    [Route("api/pdf")]
    [Authorize]
    public class PdfController : ControllerBase
    {
        private readonly IMediator _mediator;

        public PdfController(IMediator mediator) => _mediator = mediator;

        [HttpGet("{id:guid}.pdf")]
        [ProducesResponseType(200)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetPdfContent([FromRoute] Request request)
        {
            byte[] bytes = await _mediator.Send(request);
            // The content type is fixed, so the bytes are labelled as PDF whatever the handler
            // returns.
            return new FileContentResult(bytes, "application/pdf");
        }
    }
}
