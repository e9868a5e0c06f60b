/*
 * Reads the current values of the status and analog signals named in the query string. The "s" and
 * "a" strings are parsed into status and analog objects, both groups are filled concurrently
 * through the infrastructure's data API, and AutoMapper copies them into compact DTOs. The
 * validator requires at least one of the two strings, so the other may be left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Infrastructure.Services;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Belbeno.Oik.Web.Features.Tm;

public class QueryTmValues
{
  public class Request : IRequest<Response>
  {
    [FromQuery(Name = "s")]
    public string Statuses { get; init; }

    [FromQuery(Name = "a")]
    public string Analogs { get; init; }
  }

  public class RequestValidator : AbstractValidator<Request>
  {
    public RequestValidator()
    {
      // The rule is placed on the whole request so it can check both fields; it fails only when
      // both strings are null or empty.
      RuleFor(q => q)
        .Must(q => !string.IsNullOrEmpty(q.Statuses) || !string.IsNullOrEmpty(q.Analogs))
        .WithMessage("Требуется задать хотя бы один сигнал или измерение");
    }
  }

  public class Response
  {
    [JsonProperty("s")]
    public List<StatusDto> Statuses { get; init; }

    [JsonProperty("a")]
    public List<AnalogDto> Analogs { get; init; }


    public class StatusDto
    {
      [JsonProperty("s")]
      public int Status { get; init; }

      /// <summary>
      /// Ignore leaves the key out when the value equals its type default, so zero flags and an
      /// unset change time are not written. A client must read a missing key as that default.
      /// </summary>
      [JsonProperty("f", DefaultValueHandling = DefaultValueHandling.Ignore)]
      public TmFlags Flags { get; init; }

      [JsonProperty("s2", DefaultValueHandling = DefaultValueHandling.Ignore)]
      public TmS2Flags S2Flags { get; init; }

      [JsonProperty("t", DefaultValueHandling = DefaultValueHandling.Ignore)]
      [JsonConverter(typeof(UnixDateTimeConverter))]
      public DateTime ChangeTime { get; init; }
    }

    public class AnalogDto
    {
      [JsonProperty("v")]
      public float Value { get; init; }

      [JsonProperty("f", DefaultValueHandling = DefaultValueHandling.Ignore)]
      public TmFlags Flags { get; init; }

      [JsonProperty("t", DefaultValueHandling = DefaultValueHandling.Ignore)]
      [JsonConverter(typeof(UnixDateTimeConverter))]
      public DateTime ChangeTime { get; init; }
    }
  }


  public class Handler : IRequestHandler<Request, Response>
  {
    private readonly IUserService _userService;
    private readonly IMapper _mapper;

    public Handler(IUserService userService, IMapper mapper)
    {
      _userService = userService;
      _mapper = mapper;
    }

    public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
    {
      var infr = _userService.GetCurrentUserInfrastructure();

      // ToList materializes each parse result once, so the objects updated below are the same ones
      // the mapper reads.
      var tmStatuses = TmTagsParser.ParseTmStatusList(request.Statuses).ToList();
      var tmAnalogs = TmTagsParser.ParseTmAnalogList(request.Analogs).ToList();

      // The two updates run concurrently and both are awaited before mapping, so the DTOs read
      // each object after its update has finished.
      await Task.WhenAll(
        infr.OikDataApi.UpdateAnalogs(tmAnalogs),
        infr.OikDataApi.UpdateStatuses(tmStatuses));

      return new Response
      {
        Statuses = _mapper.Map<List<Response.StatusDto>>(tmStatuses),
        Analogs = _mapper.Map<List<Response.AnalogDto>>(tmAnalogs),
      };
    }
  }
}
