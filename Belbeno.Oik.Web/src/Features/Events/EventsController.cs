/*
 * Groups event read endpoints and one write endpoint under api/events, all gated by the "Events"
 * authorization policy; every action only builds or binds a MediatR request and returns what the
 * handler gives back.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.Features.Events
{
    [ApiController]
    [Route("api/events")]
    [Authorize("Events")]
    public class EventsController : ControllerBase
    {
        private readonly IMediator _mediator;

        public EventsController(IMediator mediator) => _mediator = mediator;

        [HttpGet("elix")]
        [ProducesResponseType(200)]
        public async Task<ActionResult<QueryElix.Response>> GetElix()
        {
            // Parameterless queries construct an empty request here instead of binding one from
            // the call.
            return await _mediator.Send(new QueryElix.Request());
        }

        [HttpGet("tags")]
        [ProducesResponseType(200)]
        public async Task<ActionResult<QueryTags.Response>> GetTags()
            => await _mediator.Send(new QueryTags.Request());

        [HttpGet("filter-templates")]
        [ProducesResponseType(200)]
        public async Task<ActionResult<QueryFilterTemplates.Response>> GetFilterTemplates()
            => await _mediator.Send(new QueryFilterTemplates.Request());

        [HttpPost("notes")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> SetNotes([FromBody] CommandSetNotes.Request request)
        {
            // Any handler result is discarded; the client gets a plain 200 once Send completes
            // without throwing.
            await _mediator.Send(request);
            return Ok();
        }

        /// <summary>
        /// Latest and archive bind their request properties from the query string, so their filters
        /// arrive as URL parameters.
        /// </summary>
        [HttpGet("latest")]
        [ProducesResponseType(200)]
        public async Task<ActionResult<QueryLatest.Response>> GetLatest([FromQuery] QueryLatest.Request request)
        {
            return await _mediator.Send(request);
        }

        [HttpGet("archive")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<QueryArchive.Response>> GetArchive([FromQuery] QueryArchive.Request request)
        {
            return await _mediator.Send(request);
        }
    }
}
