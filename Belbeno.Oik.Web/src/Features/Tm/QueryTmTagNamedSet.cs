/*
 * Returns the current values of up to three named sets of tags kept on the server, one each for
 * statuses, analogs and accums. The validator demands at least one set name. The handler then
 * fetches the sets one after another, for each name given. OnlyUpdated, which the route sets and
 * which is never bound from the query, decides for every set whether all values come back or only
 * those changed since the last fetch. Sets not asked for come back as empty arrays, so the client
 * gets "s", "a" and "c" in every response.
 */
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Tm;

/// <summary>
/// The values of the tags of named sets the server keeps for this connection (statuses, analogs and
/// accums by set name): all of them, or only those changed since the last fetch.
/// </summary>
public class QueryTmTagNamedSet
{
  public class Request : IRequest<Response>
  {
    /// <summary>
    /// Empty or missing means the statuses set is skipped.
    /// </summary>
    [FromQuery(Name = "ns")]
    public string NameStatuses { get; init; }

    [FromQuery(Name = "na")]
    public string NameAnalogs { get; init; }

    [FromQuery(Name = "nc")]
    public string NameAccums { get; init; }

    /// <summary>Set by the route: only the values changed since the last fetch.</summary>
    [BindNever]
    public bool OnlyUpdated { get; set; }
  }

  public class RequestValidator : AbstractValidator<Request>
  {
    public RequestValidator()
    {
      // The rule is on the whole request because it spans three fields. For example, ns=x alone
      // passes, but a request with none of ns, na or nc fails.
      RuleFor(q => q)
        .Must(q => !string.IsNullOrEmpty(q.NameStatuses) || !string.IsNullOrEmpty(q.NameAnalogs) || !string.IsNullOrEmpty(q.NameAccums))
        .WithMessage("Требуется задать хотя бы один набор");
    }
  }

  public class Response
  {
    [JsonProperty("s")]
    public List<RecordDto> Statuses { get; init; }

    [JsonProperty("a")]
    public List<RecordDto> Analogs { get; init; }

    [JsonProperty("c")]
    public List<RecordDto> Accums { get; init; }

    public class RecordDto
    {
      /// <summary>
      /// The address as a number, as the server's record gives it.
      /// </summary>
      [JsonProperty("tma")]
      public int Tma { get; init; }

      /// <summary>
      /// Set only for statuses and left out of the JSON otherwise. Value is the reverse, so a
      /// status record has "s" but no "v", and an analog or accum record has "v" but no "s".
      /// </summary>
      [JsonProperty("s", NullValueHandling = NullValueHandling.Ignore)]
      public int? Status { get; init; }

      [JsonProperty("v", NullValueHandling = NullValueHandling.Ignore)]
      public float? Value { get; init; }

      /// <summary>
      /// The record's flags cast to their integer value.
      /// </summary>
      [JsonProperty("f")]
      public int Flags { get; init; }

      /// <summary>
      /// No NullValueHandling here, so a missing change time is serialized as null.
      /// </summary>
      [JsonProperty("t")]
      public DateTime? ChangeTime { get; init; }
    }
  }

  public class Handler : IRequestHandler<Request, Response>
  {
    private readonly IUserService _userService;

    public Handler(IUserService userService)
    {
      _userService = userService;
    }

    public async Task<Response> Handle(Request request, CancellationToken cancellationToken)
    {
      var api = _userService.GetCurrentUserInfrastructure().OikDataApi;
      // The lists are created up front so that sets not asked for give empty arrays, not null.
      var response = new Response { Statuses = new(), Analogs = new(), Accums = new() };
      if (!string.IsNullOrEmpty(request.NameStatuses))
      {
        // The same OnlyUpdated choice applies to each set fetched in this request.
        var records = request.OnlyUpdated
          ? await api.GetTmStatusNamedSetUpdatedValues(request.NameStatuses)
          : await api.GetTmStatusNamedSetAllValues(request.NameStatuses);
        response.Statuses.AddRange(records.Select(r => new Response.RecordDto
          { Tma = r.Tma, Status = r.Status, Flags = (int)r.Flags, ChangeTime = r.ChangeTime }));
      }
      // Fetched only after the statuses set, if one was asked for; the calls are never concurrent.
      if (!string.IsNullOrEmpty(request.NameAnalogs))
      {
        var records = request.OnlyUpdated
          ? await api.GetTmAnalogNamedSetUpdatedValues(request.NameAnalogs)
          : await api.GetTmAnalogNamedSetAllValues(request.NameAnalogs);
        response.Analogs.AddRange(records.Select(r => new Response.RecordDto
          { Tma = r.Tma, Value = r.Value, Flags = (int)r.Flags, ChangeTime = r.ChangeTime }));
      }
      // Accums are mapped like analogs: Value, Flags and ChangeTime, with no Status.
      if (!string.IsNullOrEmpty(request.NameAccums))
      {
        var records = request.OnlyUpdated
          ? await api.GetTmAccumNamedSetUpdatedValues(request.NameAccums)
          : await api.GetTmAccumNamedSetAllValues(request.NameAccums);
        response.Accums.AddRange(records.Select(r => new Response.RecordDto
          { Tma = r.Tma, Value = r.Value, Flags = (int)r.Flags, ChangeTime = r.ChangeTime }));
      }
      return response;
    }
  }
}
