/*
 * Exposes the operator command endpoints under api/actions. Each command action first checks the
 * injected SecurityConfig flags, then hands the bound request to MediatR and answers 200 once the
 * send completes. Authorization has layers: the class-level attribute requires an authenticated
 * user, most actions add a named policy, and the runtime config can still refuse with 403 after
 * the policy passes. Handlers that report refusal with their own ResponseException have it caught
 * and turned into a 409 ProblemDetails, and every other exception leaves the action unchanged. The
 * two script-check GET endpoints skip the config check.
 */
using Belbeno.Oik.Web.Shared.Models;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Actions;

/// <summary>
/// ApiController makes ASP.NET Core answer 400 by itself when model binding leaves ModelState
/// invalid, so malformed bodies never reach the config checks or MediatR. The class-level Authorize
/// covers every action, so even the GET script checks need an authenticated user.
/// </summary>
[ApiController]
[Route("api/actions")]
[Authorize]
public class ActionsController : ControllerBase
{
    
    /// <summary>
    /// Routes each bound request to its handler; the controller holds no command logic of its own.
    /// </summary>
    private readonly IMediator _mediator;
    /// <summary>
    /// Source of the only three flags the actions consult: AllowAnonymous, AllowCommands and
    /// AllowTelecontrol.
    /// </summary>
    private readonly SecurityConfig _securityConfig;

    /// <summary>
    /// Stores the injected mediator and config; neither is used until an action runs.
    /// </summary>
    public ActionsController(IMediator mediator, SecurityConfig securityConfig)
    {
        _mediator = mediator;
        _securityConfig = securityConfig;
    }
    
    /// <summary>
    /// Проверить, подходит ли ТУ для проверки сценария управления
    /// </summary>
    /// <response code="200">OK</response>
    [HttpGet("telecontrol-script")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryTelecontrolScript.Response>> CheckTelecontrolScript([FromQuery] QueryTelecontrolScript.Request request)
    {
        // Read-only check with no SecurityConfig gate: the handler's response becomes the 200
        // body, so this works even when commands are disabled or anonymous mode is on.
        return await _mediator.Send(request);
    }

    /// <summary>
    /// Выполнить ТУ
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    /// <response code="409">Telecontrol refused</response>
    [HttpPost("telecontrol")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(409, Type = typeof(ProblemDetails))]
    [Authorize(Policy = "Telecontrol")]
    public async Task<ActionResult> Telecontrol([FromBody] CommandTelecontrol.Request request)
    {
        // Refuses when anonymous mode is on, or when commands or telecontrol are off. For example,
        // AllowAnonymous false, AllowCommands true and AllowTelecontrol false still ends in
        // Forbid, because every one of the three conditions must pass.
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands || !_securityConfig.AllowTelecontrol)
        {
            // Forbid passes the 403 to the authentication scheme's forbid handling, so that scheme
            // decides the response shape.
            return Forbid();
        }
        
        try
        {
            // Only the handler's ResponseException is caught below; any other failure in the send
            // leaves the action as an unhandled exception.
            await _mediator.Send(request);
            return Ok();
        }
        catch (CommandTelecontrol.ResponseException e)
        {
            // The exception message becomes the ProblemDetails detail, so the client gets the
            // handler's refusal reason under status 409.
            return Problem(e.Message, statusCode: 409, title: "Ошибка ТУ");
        }
    }
    
    /// <summary>
    /// Выполнить Регулирование
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    /// <response code="409">Teleregulate refused</response>
    [HttpPost("teleregulate")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(409, Type = typeof(ProblemDetails))]
    [Authorize(Policy = "Telecontrol")]
    public async Task<ActionResult> Teleregulate([FromBody] CommandTeleregulate.Request request)
    {
        // Same three-flag gate as telecontrol: regulation also needs AllowTelecontrol, not just
        // AllowCommands.
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands || !_securityConfig.AllowTelecontrol)
        {
            return Forbid();
        }
        
        try
        {
            await _mediator.Send(request);
            return Ok();
        }
        catch (CommandTeleregulate.ResponseException e)
        {
            // As with telecontrol, the handler's refusal text passes through as the detail under
            // status 409, with its own title.
            return Problem(e.Message, statusCode: 409, title: "Ошибка регулирования");
        }
    }
    
    /// <summary>
    /// Квитировать сигнал или значение
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    [HttpPost("ack")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "Ack")]
    public async Task<ActionResult> CommandAck([FromBody] CommandAck.Request request)
    {
        // Acknowledgement needs only AllowCommands and anonymous mode off; AllowTelecontrol is not
        // consulted.
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // Both lists go to the handler in one request; CommandAck's validator, not the controller,
        // requires at least one of them to be non-empty.
        await _mediator.Send(request);
        return Ok();
    }
    
    /// <summary>
    /// Установить состояние сигнала в ручную - бит ручного ввода взводится при записи
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    [HttpPost("switch-status-manually")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "SetStatus")]
    public async Task<ActionResult> SwitchStatusManually([FromBody] CommandSwitchStatusManually.Request request)
    {
        // Manual status entry uses the two-flag gate, so it stays available when AllowTelecontrol
        // is off.
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // No ResponseException is caught here, so a handler failure surfaces as an unhandled
        // exception rather than a 409.
        await _mediator.Send(request);
        return Ok();
    }
    
    /// <summary>
    /// Установить значение в ручную - бит ручного ввода взводится при записи
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    [HttpPost("set-analog-manually")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "SetAnalog")]
    public async Task<ActionResult> SetAnalogManually([FromBody] CommandSetAnalogManually.Request request)
    {
        // Manual analog entry is gated on the same two flags as manual status entry, under the
        // SetAnalog policy instead of SetStatus.
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        await _mediator.Send(request);
        return Ok();
    }
    
    /// <summary>
    /// Установить состояния сигналов в контроллере
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    [HttpPost("set-statuses")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "SetStatus")]
    public async Task<ActionResult> CommandSetStatuses([FromBody] CommandSetStatuses.Request request)
    {
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // The whole list goes out as one request; the controller neither splits it nor reports
        // results per item.
        await _mediator.Send(request);
        return Ok();
    }
    
    /// <summary>
    /// Установить значения измерений в контроллере
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    [HttpPost("set-analogs")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "SetAnalog")]
    public async Task<ActionResult> CommandSetAnalogs([FromBody] CommandSetAnalogs.Request request)
    {
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // Addresses and values travel together; CommandSetAnalogs' validator checks that they pair
        // up, not this action.
        await _mediator.Send(request);
        return Ok();
    }
    
    
    
    /// <summary>
    /// Удалить информацию о сигнале из системы сортировки тревог, если событие с его ID не активно
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    [HttpPost("remove-alert")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "Ack")]
    public async Task<ActionResult> CommandRemoveAlert([FromBody] CommandRemoveAlert.Request request)
    {
        // Alert removal shares the Ack policy and the two-flag gate with acknowledgement.
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // The raw Id bytes go through unchanged; the RemoveAlert handler hands them straight to
        // the data API.
        await _mediator.Send(request);
        return Ok();
    }
    
    /// <summary>
    /// Установить, блокировать ли значение измерения, или разблокировать
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    [HttpPost("switch-analog-manually-blocked")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "BlockManually")]
    public async Task<ActionResult> CommandSwitchAnalogManuallyBlocked([FromBody] CommandSwitchAnalogManuallyBlocked.Request request)
    {
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // Shares the BlockManually policy with status blocking and tag-event blocking; only the
        // request type differs.
        await _mediator.Send(request);
        return Ok();
    }
    
    /// <summary>
    /// Установить, блокировать ли состояние сигнала, или разблокировать
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    [HttpPost("switch-status-manually-blocked")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "BlockManually")]
    public async Task<ActionResult> CommandSwitchStatusManuallyBlocked([FromBody] CommandSwitchStatusManuallyBlocked.Request request)
    {
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // Uses the same policy and gate as the analog variant above, with a status request
        // instead.
        await _mediator.Send(request);
        return Ok();
    }
    
    /// <summary>
    /// Установить состояния отдельных бит сигнала (квитирование, блокировка, ручной ввод, несоответствие времени и т.д.)
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    [HttpPost("switch-status-flags")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "SetStatus")]
    public async Task<ActionResult> CommandSwitchStatusFlags([FromBody] CommandSwitchStatusFlags.Request request)
    {
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // Which status bits change is carried entirely by the request; the controller does not
        // inspect the flags.
        await _mediator.Send(request);
        return Ok();
    }
    
    /// <summary>
    /// Установить или сбросить признак нормального состояния для сигнала
    /// </summary>
    /// <response code="200">OK</response>
    /// <response code="400">Malformed arguments</response>
    /// <response code="403">Forbidden</response>
    /// <response code="409">System Error</response>
    [HttpPost("set-normal-status")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(409, Type = typeof(ProblemDetails))]
    [Authorize(Policy = "SetStatus")]
    public async Task<ActionResult> CommandSetNormalStatus([FromBody] CommandSetNormalStatus.Request request)
    {
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // Unlike the telecontrol actions, this 409 carries no detail text, because the caught
        // exception is never read.
        try
        {
            await _mediator.Send(request);
            return Ok();
        }
        catch (CommandSetNormalStatus.ResponseException) 
        {
            // Reached when the handler's read-back of the normal state differs from the requested
            // one.
            return Problem(statusCode: 409, title: "Ошибка изменения нормального режима");
        }
    }


    /// <summary>
    /// Проверить регулирование по сценарию управления
    /// </summary>
    [HttpGet("regulate-script")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryTelecontrolScript.Response>> CheckTeleregulateScript([FromQuery] QueryTeleregulateScript.Request request)
    {
        // The regulation request's handler result goes back as the shared telecontrol-script
        // response type, and there is no config gate, as with the telecontrol check.
        return await _mediator.Send(request);
    }

    /// <summary>
    /// Ввести пароль ТУ
    /// </summary>
    [HttpPost("telecontrol-password")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "Telecontrol")]
    public async Task<ActionResult> TelecontrolPassword([FromBody] CommandTelecontrolPassword.Request request)
    {
        // Password entry uses the same three-flag gate as telecontrol itself, so with
        // AllowTelecontrol off neither can be used.
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands || !_securityConfig.AllowTelecontrol)
        {
            return Forbid();
        }
        await _mediator.Send(request);
        return Ok();
    }

    /// <summary>
    /// Квитировать всё
    /// </summary>
    [HttpPost("ack-all")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "Ack")]
    public async Task<ActionResult> CommandAckAll()
    {
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // ack-all takes no body, so the action builds an empty request here; its handler decides
        // what gets acknowledged.
        await _mediator.Send(new CommandAckAll.Request());
        return Ok();
    }

    /// <summary>
    /// Удалить тревоги
    /// </summary>
    [HttpPost("remove-alerts")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "Ack")]
    public async Task<ActionResult> CommandRemoveAlerts([FromBody] CommandRemoveAlerts.Request request)
    {
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // The batch removal goes out as one request, with no per-alert result returned to the
        // client.
        await _mediator.Send(request);
        return Ok();
    }

    /// <summary>
    /// Заблокировать события телепараметра до заданного времени
    /// </summary>
    [HttpPost("block-tag-events")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(409, Type = typeof(ProblemDetails))]
    [Authorize(Policy = "BlockManually")]
    public Task<ActionResult> BlockTagEvents([FromBody] CommandBlockTagEvents.Request request)
        => SendBlockTagEvents(request);

    /// <summary>
    /// Разблокировать события телепараметра
    /// </summary>
    [HttpPost("unblock-tag-events")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(409, Type = typeof(ProblemDetails))]
    [Authorize(Policy = "BlockManually")]
    public Task<ActionResult> UnblockTagEvents([FromBody] CommandBlockTagEvents.Request request)
        => SendBlockTagEvents(new CommandBlockTagEvents.Request { Tag = request.Tag });

    /// <summary>
    /// Shared by block-tag-events and unblock-tag-events, so both get the same gate and 409
    /// mapping. The unblock endpoint builds a fresh request that carries only Tag, so every other
    /// field of the client's body is dropped and keeps its default before it gets here.
    /// </summary>
    private async Task<ActionResult> SendBlockTagEvents(CommandBlockTagEvents.Request request)
    {
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        try
        {
            await _mediator.Send(request);
            return Ok();
        }
        catch (CommandBlockTagEvents.ResponseException)
        {
            // The handler's exception is caught without reading it, so the 409 carries only the
            // title.
            return Problem(statusCode: 409, title: "Ошибка блокировки событий");
        }
    }

    /// <summary>
    /// Установить состояние сигнала задним числом
    /// </summary>
    [HttpPost("set-status-backdate-manually")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(409, Type = typeof(ProblemDetails))]
    [Authorize(Policy = "SetStatus")]
    public Task<ActionResult> SetStatusBackdateManually([FromBody] CommandSetBackdateManually.Request request)
        => SendSetBackdateManually(new CommandSetBackdateManually.Request { Status = request.Status, Value = request.Value, Time = request.Time });

    /// <summary>
    /// Установить значение измерения задним числом
    /// </summary>
    [HttpPost("set-analog-backdate-manually")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(409, Type = typeof(ProblemDetails))]
    [Authorize(Policy = "SetAnalog")]
    public Task<ActionResult> SetAnalogBackdateManually([FromBody] CommandSetBackdateManually.Request request)
        => SendSetBackdateManually(new CommandSetBackdateManually.Request { Analog = request.Analog, Value = request.Value, Time = request.Time });

    /// <summary>
    /// Shared by the status and analog backdate endpoints. Each endpoint rebuilds the request and
    /// copies only its own address field: the status endpoint copies Status, Value and Time and
    /// drops Analog, while the analog endpoint copies Analog, Value and Time and drops Status, so
    /// one call cannot address both kinds.
    /// </summary>
    private async Task<ActionResult> SendSetBackdateManually(CommandSetBackdateManually.Request request)
    {
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        try
        {
            await _mediator.Send(request);
            return Ok();
        }
        catch (CommandSetBackdateManually.ResponseException)
        {
            // Both backdate endpoints report a refusal under this one title, whichever address
            // kind was sent.
            return Problem(statusCode: 409, title: "Ошибка ручного ввода");
        }
    }

    /// <summary>
    /// Переключить флаги измерения
    /// </summary>
    [HttpPost("switch-analog-flags")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [Authorize(Policy = "SetAnalog")]
    public async Task<ActionResult> CommandSwitchAnalogFlags([FromBody] CommandSwitchAnalogFlags.Request request)
    {
        if (_securityConfig is { AllowAnonymous: true } || !_securityConfig.AllowCommands)
        {
            return Forbid();
        }
        // Flag changes for measurements go through the SetAnalog policy, while status flags use
        // SetStatus.
        await _mediator.Send(request);
        return Ok();
    }
}
