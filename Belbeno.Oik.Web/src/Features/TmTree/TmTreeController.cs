/*
 * Serves a read-only hierarchy under api/tm-tree to callers who satisfy the "Tm" authorization
 * policy. Routes narrow step by step: the root lists channels, a channel id lists its Rtus, and a
 * channel and Rtu id pair lists tags. The suffixes s, a and i under that pair select statuses,
 * analogs and accums. Route values bind into request objects that are forwarded to MediatR
 * unchanged.
 */
using Belbeno.Oik.Web.Features.TmTree;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.TmTree
{
    [ApiController] 
    [Route("api/tm-tree")]
    [Authorize(Policy = "Tm")]
    public class TmTreeController : ControllerBase
    {
        private readonly IMediator _mediator;

        public TmTreeController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet]
        public async Task<ActionResult<QueryChannels.Response>> GetChannels()
        {
            return await _mediator.Send(new QueryChannels.Request());
        }
        
        [HttpGet("ch-and-rtu")]
        public async Task<ActionResult<QueryChannelsAndRtus.Response>> GetChannelsAndRtus()
            => await _mediator.Send(new QueryChannelsAndRtus.Request());

        /// <summary>
        /// The :int constraints stop non-numeric segments from matching. The trailing i keeps this
        /// route apart from GetTags, which uses the same two ids.
        /// </summary>
        [HttpGet("{channelId:int}/{rtuId:int}/i")]
        public async Task<ActionResult<QueryAccums.Response>> GetAccums([FromRoute] QueryAccums.Request request)
            => await _mediator.Send(request);

        /// <summary>
        /// [FromRoute] fills the request from the path. For example, api/tm-tree/5 sends a
        /// QueryRtus.Request with channelId 5.
        /// </summary>
        [HttpGet("{channelId:int}")]
        public async Task<ActionResult<QueryRtus.Response>> GetRtus([FromRoute] QueryRtus.Request request)
        {
            return await _mediator.Send(request);
        }
        
        [HttpGet("{channelId:int}/{rtuId:int}")]
        public async Task<ActionResult<QueryTags.Response>> GetTags([FromRoute] QueryTags.Request request)
        {
            return await _mediator.Send(request);
        }
        
        [HttpGet("{channelId:int}/{rtuId:int}/s")]
        public async Task<ActionResult<QueryStatuses.Response>> GetStatuses([FromRoute] QueryStatuses.Request request)
        {
            return await _mediator.Send(request);
        }
        
        [HttpGet("{channelId:int}/{rtuId:int}/a")]
        public async Task<ActionResult<QueryAnalogs.Response>> GetAnalogs([FromRoute] QueryAnalogs.Request request)
        {
            return await _mediator.Send(request);
        }
    }
}
