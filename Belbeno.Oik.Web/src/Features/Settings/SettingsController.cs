/*
 * Exposes five GET endpoints under api/settings, each open only to signed-in users. Each endpoint
 * sends one MediatR request and returns its result. The global and user settings come back as raw
 * UTF-8 bytes sent with an application/json content type. Grid settings, scheme customizations and
 * app config are returned as typed responses, serialized as JSON.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Settings;

/// <summary>
/// The settings the web client loads after sign-in.
/// </summary>
[ApiController]
[Route("api/settings")]
[Authorize]
public class SettingsController : ControllerBase
{
    private readonly IMediator _mediator;

    public SettingsController(IMediator mediator) => _mediator = mediator;

    /// <summary>
    /// The bytes are sent as they are stored. When nothing is stored, the handler returns an empty
    /// array, so the answer is a 200 with an empty body, not "{}".
    /// </summary>
    [HttpGet("global")]
    [ProducesResponseType(200)]
    public async Task<ActionResult> GetGlobalSettings()
        => new FileContentResult(await _mediator.Send(new QueryGlobalSettings.Request()), "application/json");

    [HttpGet("user")]
    [ProducesResponseType(200)]
    public async Task<ActionResult> GetUserSettings()
        => new FileContentResult(await _mediator.Send(new QueryUserSettings.Request()), "application/json");

    /// <summary>
    /// Grid columns belong to the signed-in user; both lists are always present.
    /// </summary>
    [HttpGet("grid")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryGridSettings.Response>> GetGridSettings()
        => await _mediator.Send(new QueryGridSettings.Request());

    [HttpGet("scheme-customizations")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QuerySchemeCustomizations.Response>> GetSchemeCustomizations()
        => await _mediator.Send(new QuerySchemeCustomizations.Request());

    /// <summary>
    /// This endpoint reads host configuration only, not the database.
    /// </summary>
    [HttpGet("app-config")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryAppConfig.Response>> GetAppConfig()
        => await _mediator.Send(new QueryAppConfig.Request());
}
