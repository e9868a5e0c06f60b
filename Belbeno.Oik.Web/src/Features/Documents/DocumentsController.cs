/*
 * Exposes authenticated GET endpoints under api/documents that each pass a request object to
 * MediatR and return the handler's result unchanged; the controller holds no logic beyond routing
 * and binding.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.Features.Documents
{
    [ApiController]
    [Route("api/documents")]
    [Authorize]
    public class DocumentsController : ControllerBase
    {
        private readonly IMediator _mediator;

        public DocumentsController(IMediator mediator) => _mediator = mediator;

        [HttpGet]
        [ProducesResponseType(200)]
        public async Task<ActionResult<QueryCatalog.Response>> GetDocumentCatalog()
        {
            return await _mediator.Send(new QueryCatalog.Request());
        }

        /// <summary>
        /// The {id:guid} constraint makes a non-GUID segment miss this route entirely, and the id
        /// is bound from the route into the request object.
        /// </summary>
        [HttpGet("{id:guid}/calc-script")]
        [ProducesResponseType(200)]
        public async Task<ActionResult<QueryCalcScript.Response>> GetCalcScript([FromRoute] QueryCalcScript.Request request)
            => await _mediator.Send(request);

        /// <summary>
        /// Nothing here produces the declared 403 and 404; the action returns the sent result
        /// directly, so those outcomes must arise during Send.
        /// </summary>
        [HttpGet("{id:guid}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<QueryDocument.Response>> GetDocument([FromRoute] QueryDocument.Request request)
        {
            return await _mediator.Send(request);
        }
    }
}
