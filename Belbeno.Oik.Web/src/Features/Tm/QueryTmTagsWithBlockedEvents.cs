/*
 * Lists the tags whose events are blocked, as reported by the current user's data API. Each tag is
 * sent as its address string and name. The block time field is never filled, so it goes out as
 * null.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Tm;

/// <summary>
/// The tags whose events are blocked on the server.
/// </summary>
public class QueryTmTagsWithBlockedEvents
{
  public class Request : IRequest<Response>
  {
  }

  public class Response
  {
    /// <summary>
    /// Holds one entry for each tag returned, in the order the API gave them.
    /// </summary>
    [JsonProperty("t")]
    public List<Dto> Tags { get; init; }

    public class Dto
    {
      /// <summary>
      /// Filled by the address's ToString.
      /// </summary>
      [JsonProperty("tma")]
      public string TmAddrString { get; init; }
      [JsonProperty("n")]
      public string Name { get; init; }
      /// <summary>The server names no block time here.</summary>
      [JsonProperty("ebt")]
      public DateTime? EventBlockTime { get; init; }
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
      // Uses the current user's infrastructure, so the list is the one that user's connection
      // sees.
      var tags = await _userService.GetCurrentUserInfrastructure().OikDataApi.GetTagsWithBlockedEvents();
      return new Response
      {
        Tags = tags.Select(t => new Response.Dto { TmAddrString = t.TmAddr.ToString(), Name = t.Name }).ToList()
      };
    }
  }
}
