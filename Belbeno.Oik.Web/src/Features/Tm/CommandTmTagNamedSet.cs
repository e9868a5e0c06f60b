using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Tm;

/// <summary>
/// Creates a named set of tags of one type on the server (its values are then fetched by name), or
/// deletes it when no addresses are given.
/// </summary>
public class CommandTmTagNamedSet
{
  public class Request : IRequest
  {
    [JsonProperty("n")]
    public string Name { get; init; }

    /// <summary>The client's TmType number: 1 status, 2 analog, 3 accum.</summary>
    [JsonProperty("tt")]
    public int TmType { get; init; }

    [JsonProperty("tma")]
    public List<string> TmAddrStrings { get; init; }
  }

  public class RequestValidator : AbstractValidator<Request>
  {
    public RequestValidator()
    {
      RuleFor(q => q.Name).NotNull().NotEmpty();
      RuleFor(q => q.TmType).InclusiveBetween(1, 3);
    }
  }

  public class Handler : AsyncRequestHandler<Request>
  {
    private readonly IUserService _userService;

    public Handler(IUserService userService)
    {
      _userService = userService;
    }

    protected override async Task Handle(Request request, CancellationToken cancellationToken)
    {
      var api = _userService.GetCurrentUserInfrastructure().OikDataApi;
      var type = (TmType)request.TmType;
      if (request.TmAddrStrings == null)
      {
        await api.DeleteTmTagNamedSet(request.Name, type);
        return;
      }
      var tags = request.TmAddrStrings.Select(s => TmAddr.TryParse(s, out var addr, type)
          ? TmTag.Create(addr)
          : throw new TmAddrParserException(type, s))
        .ToList();
      await api.CreateTmTagNamedSet(request.Name, type, tags);
    }
  }
}
