/*
 * Exposes two GET endpoints under api/server, both limited to authenticated callers. Each builds
 * an empty request, sends it through MediatR and returns the matching handler's response, so all
 * server logic lives in the handlers.
 */
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Server
{
    [ApiController]
    [Route("api/server")]
    [Authorize]
    public class ServerController : ControllerBase
    {
        /// <summary>
        /// Supplied by dependency injection and used by both actions.
        /// </summary>
        private readonly IMediator _mediator;

        public ServerController(IMediator mediator)
        {
            _mediator = mediator;
        }
        
        /// <summary>
        /// Получение состояния сервера (необходимо подключение Inter.Functions)
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ProducesResponseType(StatusCodes.Status200OK)]
        public async Task<ActionResult<QueryServer.Response>> QueryServer()
        {
            // The handler's response converts implicitly to ActionResult, so it is returned as the
            // 200 body with no extra wrapping.
            return await _mediator.Send(new QueryServer.Request());
        }
        
        /// <summary>
        /// Получение текущего времение сервера (не требует подключения Inter.Functions)
        /// </summary>
        /// <returns></returns>
        [HttpGet("time")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        public async Task<ActionResult<QueryServerTime.Response>> GetTime()
        {
            return await _mediator.Send(new QueryServerTime.Request());
        }
    }
}
