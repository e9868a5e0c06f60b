/*
 * Returns one saved tag list by id. A single SQL query fetches the list's name and a JSON tag
 * blob, and the blob is turned into status and analog objects. Those objects are filled through
 * the infrastructure's data API, then AutoMapper copies them into the response DTOs. The list is
 * visible only if the current user owns it or it is public; otherwise, or when the id matches no
 * row, the handler throws ResponseNotFoundException. A list whose tag blob is empty or
 * deserializes to null comes back with its name and two empty lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Dapper;
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Shared.Models;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Tm;

public class QueryTmTagList
{
  public class Request : IRequest<Response>
  {
    public Guid Id { get; init; }
  }

  public class RequestValidator : AbstractValidator<Request>
  {
    public RequestValidator()
    {
      // NotEmpty rejects Guid.Empty, so an id left at its default fails validation.
      RuleFor(q => q.Id).NotNull().NotEmpty();
    }
  }

  public class Response
  {
    public string Name { get; init; }

    [JsonProperty("s")]
    public List<SharedTmStatusDto> Statuses { get; init; }

    [JsonProperty("a")]
    public List<SharedTmAnalogDto> Analogs { get; init; }
  }

  public class ResponseNotFoundException : NotFoundException
  { }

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
      var user = _userService.GetCurrentUserInfo();

      using var sql = infr.CreateOikSqlConnection();
      await sql.OpenAsync();

      // Rows of other owners pass only when ispublic is true, so another user's private list looks
      // exactly like an id that does not exist.
      const string sqlScript = @"SELECT name, tags
                              FROM oik_tmtag_list
                              WHERE (id = @Id) AND ((ownerid = @userId) OR (ownerid != @userId AND ispublic))";

      var queryResult = await sql.DbConnection.QueryFirstOrDefaultAsync<(string name, string tags)>(sqlScript,
        new
        {
          request.Id,
          userId = user.Id,
        });

      // With no matching row, Dapper returns the default tuple, so name is null and the check
      // below throws; a stored empty name is treated the same way.
      var (name, tags) = queryResult;

      if (string.IsNullOrEmpty(name))
        throw new ResponseNotFoundException();

      var response = new Response
      {
        Name = name,
        Statuses = new List<SharedTmStatusDto>(),
        Analogs = new List<SharedTmAnalogDto>(),
      };

      if (!TryParseJsonTags(tags, out var tmStatuses, out var tmAnalogs))
        return response;

      // All four calls start at once and are awaited together, and each analog and status object
      // is passed to two of them. The mapping below runs only after every call has finished.
      await Task.WhenAll(
        infr.OikDataApi.UpdateTagsPropertiesAndClassData(tmAnalogs),
        infr.OikDataApi.UpdateAnalogs(tmAnalogs),
        infr.OikDataApi.UpdateTagsPropertiesAndClassData(tmStatuses),
        infr.OikDataApi.UpdateStatuses(tmStatuses));

      response.Statuses.AddRange(_mapper.Map<List<SharedTmStatusDto>>(tmStatuses));
      response.Analogs.AddRange(_mapper.Map<List<SharedTmAnalogDto>>(tmAnalogs));

      return response;
    }

    /// <summary>
    /// Returns false only for a null or empty string or a JSON null. For example,
    /// {"statuses":[1,2],"analogs":[7]} yields two TmStatus and one TmAnalog and returns true,
    /// because Newtonsoft matches property names without regard to case. Malformed JSON is not
    /// caught here, so the exception reaches the caller.
    /// </summary>
    private static bool TryParseJsonTags(string jsonTags,
                                         out List<TmStatus> tmStatuses,
                                         out List<TmAnalog> tmAnalogs)
    {
      tmStatuses = new List<TmStatus>();
      tmAnalogs  = new List<TmAnalog>();

      if (string.IsNullOrEmpty(jsonTags))
        return false;

      var parsedTags = JsonConvert.DeserializeObject<JsonTags>(jsonTags);
      if (parsedTags == null)
        return false;

      if (!parsedTags.Statuses.IsNullOrEmpty())
        tmStatuses.AddRange(parsedTags.Statuses.Select(addr => new TmStatus(new TmAddr(TmType.Status, addr))));

      if (!parsedTags.Analogs.IsNullOrEmpty())
        tmAnalogs.AddRange(parsedTags.Analogs.Select(addr => new TmAnalog(new TmAddr(TmType.Analog, addr))));

      return true;
    }

    /// <summary>
    /// Shape of the stored tag blob: plain numeric addresses, which get their status or analog type
    /// only when converted above.
    /// </summary>
    private class JsonTags
    {
      public List<uint> Statuses { get; set; }
      public List<uint> Analogs  { get; set; }
    }
  }
}
