/*
 * Lists the tag lists the current user may open: every list they own plus the public lists of
 * other owners, sorted by name, each with its id, name and public flag. Dapper fills each Dto from
 * the id, name and ispublic columns by matching them to property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Tm;

public class QueryTmTagLists
{
  public class Request : IRequest<Response>
  {
  }

  public class Response
  {
    public class Dto
    {
      public Guid Id { get; set; }
      public string Name { get; set; }
      public bool IsPublic { get; set; }
    }

    /// <summary>
    /// The whole collection serializes under the single key "l".
    /// </summary>
    [JsonProperty("l")]
    public List<Dto> Lists { get;init; }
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
      var infr = _userService.GetCurrentUserInfrastructure();
      var user = _userService.GetCurrentUserInfo();

      using var connection = infr.CreateOikSqlConnection();
      await connection.OpenAsync(cancellationToken);

      // The user's own lists appear whether public or not; rows with the same name come back in no
      // defined order.
      const string sqlScript = @"SELECT id, name, ispublic
                              FROM oik_tmtag_list
                              WHERE (ownerid = @userId) OR (ownerid != @userId AND ispublic)
                              ORDER BY name";

      var result = await connection.DbConnection.QueryAsync<Response.Dto>(sqlScript, new
      {
        userId = user.Id,
      });

      return new Response
      {
        Lists = result.ToList()
      };
    }
  }
}
