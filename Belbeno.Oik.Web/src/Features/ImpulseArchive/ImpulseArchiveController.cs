/*
 * Provides read-only queries over the impulse archive under api/impulse-archive, restricted by the
 * "Retro" authorization policy; each action binds its request from the query string and forwards
 * it to MediatR unchanged.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.Features.ImpulseArchive
{
    [ApiController]
    [Route("api/impulse-archive")]
    [Authorize("Retro")]
    public class ImpulseArchiveController : ControllerBase
    {
        private readonly IMediator _mediator;

        public ImpulseArchiveController(IMediator mediator) => _mediator = mediator;

        /// <summary>
        /// This method has no check behind the declared 400; with [ApiController], query values
        /// that fail binding or validation yield an automatic 400 before the action runs.
        /// </summary>
        [HttpGet("instant")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<QueryInstant.Response>> GetInstant([FromQuery] QueryInstant.Request request)
        {
            return await _mediator.Send(request);
        }

        [HttpGet("average")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<QueryAverage.Response>> GetAverage([FromQuery] QueryAverage.Request request)
        {
            return await _mediator.Send(request);
        }

        /// <summary>
        /// The declared return type is QueryInstant.Response, so the request sent here must resolve
        /// through MediatR to that type for this to compile.
        /// </summary>
        [HttpGet("slices")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<QueryInstant.Response>> GetSlices([FromQuery] QuerySlices.Request request)
            => await _mediator.Send(request);

        [HttpGet("today-average")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<QueryTodayAverage.Response>> GetTodayAverage([FromQuery] QueryTodayAverage.Request request)
        {
            return await _mediator.Send(request);
        }
    }
}
