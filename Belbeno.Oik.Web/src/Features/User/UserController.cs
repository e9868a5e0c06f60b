/*
 * Maps the user endpoints onto MediatR requests. Login is the one action open without
 * authentication: it sends CommandLogin and turns the handler's refusal into a 401 whose general
 * error is the server's reason. Logout and the current-user query only forward their requests,
 * under the class's [Authorize].
 */
using Belbeno.Oik.Web.Shared.EndpointModels;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.User;

[ApiController]
[Route("api/user")]
[Authorize]
public class UserController : ControllerBase
{
    private readonly IMediator _mediator;

    public UserController(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// Войти в систему
    /// </summary>
    /// <response code="200">The token</response>
    /// <response code="401">Refused, with the server's reason as the general error</response>
    [HttpPost("login")]
    [AllowAnonymous]
    [ProducesResponseType(200)]
    [ProducesResponseType(401)]
    public async Task<ActionResult<CommandLogin.Response>> Login([FromBody] CommandLogin.Request request)
    {
        try
        {
            // The handler throws ResponseException when SignIn opens no session; any other
            // exception passes on to the exception-handling middleware.
            return await _mediator.Send(request);
        }
        catch (CommandLogin.ResponseException e)
        {
            // The refusal text goes under the general error key, not under a field's key.
            var error = new EndpointErrorResponseData();
            error.Errors[EndpointErrorResponseData.GeneralErrorKey] = new[] { e.Message };
            return Unauthorized(error);
        }
    }

    /// <summary>
    /// Выйти из системы
    /// </summary>
    [HttpPost("logout")]
    [ProducesResponseType(200)]
    public async Task<ActionResult> Logout()
    {
        // The handler removes the session named by the token's sid claim and disposes its TM
        // connection. Later lookups of that session throw TokenException; a missing or unknown
        // session id changes nothing.
        await _mediator.Send(new CommandLogout.Request());
        return Ok();
    }

    /// <summary>
    /// Текущий пользователь
    /// </summary>
    [HttpGet, HttpPost]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryUser.Response>> GetUser()
        => await _mediator.Send(new QueryUser.Request());
}
