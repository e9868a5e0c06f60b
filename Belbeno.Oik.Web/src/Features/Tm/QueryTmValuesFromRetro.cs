/*
 * Returns the values that statuses and analogs had at a given past time. It uses the same response
 * type as QueryTmValues, so the client reads retro and live values alike. The handler parses the
 * two address strings into tag lists and passes each list with the time to the data API's retro
 * update. It then maps those same lists to DTOs, so the response carries whatever state the two
 * calls left on them. The time is required, and at least one of the two lists must be given.
 */
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using Microsoft.AspNetCore.Mvc;
using MediatR;

namespace Belbeno.Oik.Web.Features.Tm;

/// <summary>
/// The values statuses and analogs had at a past time (a scheme in retro mode), answered as the
/// current values are.
/// </summary>
public class QueryTmValuesFromRetro
{
  public class Request : IRequest<QueryTmValues.Response>
  {
    [FromQuery(Name = "s")]
    public string Statuses { get; init; }

    [FromQuery(Name = "a")]
    public string Analogs { get; init; }

    [FromQuery(Name = "t")]
    public DateTime? Time { get; init; }
  }

  public class RequestValidator : AbstractValidator<Request>
  {
    public RequestValidator()
    {
      // Spans two fields, so it is a rule on the whole request; either list may be empty, but not
      // both.
      RuleFor(q => q)
        .Must(q => !string.IsNullOrEmpty(q.Statuses) || !string.IsNullOrEmpty(q.Analogs))
        .WithMessage("Требуется задать хотя бы один сигнал или измерение");
      // This rule is what makes the Time!.Value below safe to read.
      RuleFor(q => q.Time).NotNull();
    }
  }

  public class Handler : IRequestHandler<Request, QueryTmValues.Response>
  {
    private readonly IUserService _userService;
    private readonly IMapper _mapper;

    public Handler(IUserService userService, IMapper mapper)
    {
      _userService = userService;
      _mapper = mapper;
    }

    public async Task<QueryTmValues.Response> Handle(Request request, CancellationToken cancellationToken)
    {
      var infr = _userService.GetCurrentUserInfrastructure();

      // Both strings are parsed even when one is empty.
      var tmStatuses = TmTagsParser.ParseTmStatusList(request.Statuses).ToList();
      var tmAnalogs = TmTagsParser.ParseTmAnalogList(request.Analogs).ToList();

      // Statuses are updated first, then analogs, each awaited before the next starts.
      await infr.OikDataApi.UpdateStatusesFromRetro(tmStatuses, request.Time!.Value);
      await infr.OikDataApi.UpdateAnalogsFromRetro(tmAnalogs, request.Time!.Value);

      // Mapped from the objects passed to the retro calls above, not from fresh data.
      return new QueryTmValues.Response
      {
        Statuses = _mapper.Map<List<QueryTmValues.Response.StatusDto>>(tmStatuses),
        Analogs = _mapper.Map<List<QueryTmValues.Response.AnalogDto>>(tmAnalogs),
      };
    }
  }
}
