/*
 * Handles a request to block or unblock a tag's events. The validator requires a tag text. The
 * handler parses it into an address, builds a tag and calls the current user's data API, then
 * throws when the API reports failure.
 */
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Actions;

/// <summary>
/// Blocks the events of a tag until a time, or unblocks them. The tag comes by its full address
/// ("#TC1:2:3").
/// </summary>
public class CommandBlockTagEvents
{
    public class Request : IRequest
    {
        [JsonProperty("tag")]
        public string Tag { get; init; }
        /// <summary>Null unblocks.</summary>
        [JsonProperty("end")]
        public DateTime? EndBlockTime { get; init; }
        [JsonProperty("r")]
        public string Reason { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Tag).NotNull().NotEmpty();
        }
    }

    public class ResponseException : Exception
    {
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
            // An address that doesn't parse is reported with an unknown type, because the type
            // comes from parsing.
            if (!TmAddr.TryParse(request.Tag, out var tmAddr))
                throw new TmAddrParserException(TmType.Unknown, request.Tag);
            var api = _userService.GetCurrentUserInfrastructure().OikDataApi;
            var tag = TmTag.Create(tmAddr);
            // A given end time blocks until then, and a missing one unblocks, so one request
            // serves both.
            var done = request.EndBlockTime is { } end
                ? await api.BlockTagEventsTemporarily(tag, end)
                : await api.UnblockTagEvents(tag);
            // False from either call becomes ResponseException, which carries no message.
            if (!done)
                throw new ResponseException();
        }
    }
}
