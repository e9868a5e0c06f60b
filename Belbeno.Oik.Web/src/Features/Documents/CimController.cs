/*
 * Three thin API controllers, all requiring an authenticated user, that forward to MediatR
 * handlers. The CIM and Excel controllers share the document-content query. Each sets the query's
 * document type from the route it serves and returns the bytes with that format's content type.
 * The report controller returns a report's description, or a search by specialty, as JSON.
 */
using Belbeno.Oik.Web.Infrastructure.Models;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Belbeno.Oik.Web.Features.Documents;

/// <summary>
/// CIM schemes: a scheme's content (JSON) and what they draw with.
/// </summary>
[ApiController]
[Route("api/cim")]
[Authorize]
public class CimController : ControllerBase
{
    private readonly IMediator _mediator;

    public CimController(IMediator mediator) => _mediator = mediator;

    /// <summary>
    /// The guid constraint means an id that isn't a guid matches no route here.
    /// </summary>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetCimScheme([FromRoute] QueryDocumentContent.Request request)
    {
        // The type is set here, not taken from the client, so this route always asks for a CIM
        // scheme. The bytes are sent as JSON without being parsed.
        request.DocType = DocumentType.CimScheme;
        return new FileContentResult(await _mediator.Send(request), "application/json");
    }

    [HttpGet("styles")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryCimLibrary.Response>> GetStyles()
        => await _mediator.Send(new QueryCimLibrary.Request { Styles = true });

    [HttpGet("custom-elements")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryCimLibrary.Response>> GetCustomElements()
        => await _mediator.Send(new QueryCimLibrary.Request());
}

/// <summary>
/// An Excel dashboard's workbook.
/// </summary>
[ApiController]
[Route("api/excel")]
[Authorize]
public class ExcelController : ControllerBase
{
    private readonly IMediator _mediator;

    public ExcelController(IMediator mediator) => _mediator = mediator;

    [HttpGet("{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetWorkbook([FromRoute] QueryDocumentContent.Request request)
    {
        // As for CIM, the document type is fixed by the route, and the bytes go out with the xlsx
        // content type.
        request.DocType = DocumentType.ExcelDashboard;
        return new FileContentResult(await _mediator.Send(request), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
    }
}

/// <summary>
/// Report documents' descriptions (their content is the report service's).
/// </summary>
[ApiController]
[Route("api/report-info")]
[Authorize]
public class ReportInfoController : ControllerBase
{
    private readonly IMediator _mediator;

    public ReportInfoController(IMediator mediator) => _mediator = mediator;

    [HttpGet("{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<QueryReportInfo.Response>> GetReportInfo([FromRoute] QueryReportInfo.Request request)
        => await _mediator.Send(request);

    /// <summary>
    /// The literal find segment takes precedence over the id route, and the search parameters come
    /// from the query string.
    /// </summary>
    [HttpGet("find")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<QueryReportsBySpecialty.Response>> FindBySpecialty([FromQuery] QueryReportsBySpecialty.Request request)
        => await _mediator.Send(request);
}
