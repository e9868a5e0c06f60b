/*
 * Sets a value manually as of a past time for exactly one tag, either a status or an analog. The
 * validator demands one of the two addresses, plus a value and a time. The handler picks the API
 * call by which address is present and throws when the API reports failure.
 */
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Actions;

/// <summary>
/// Sets a status or an analog manually as of a past time (the value enters the history there).
/// </summary>
public class CommandSetBackdateManually
{
    public class Request : IRequest
    {
        [JsonProperty("s")]
        public string Status { get; init; }
        [JsonProperty("a")]
        public string Analog { get; init; }
        [JsonProperty("v")]
        public float? Value { get; init; }
        [JsonProperty("t")]
        public DateTime? Time { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // Comparing the two emptiness tests with != acts as an exclusive or. Giving both
            // addresses, or neither, fails with this message.
            RuleFor(q => q)
                .Must(q => string.IsNullOrEmpty(q.Status) != string.IsNullOrEmpty(q.Analog))
                .WithMessage("Требуется задать сигнал или измерение");
            RuleFor(q => q.Value).NotNull();
            RuleFor(q => q.Time).NotNull();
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
            var api = _userService.GetCurrentUserInfrastructure().OikDataApi;
            // A status takes an integer value, so the float is truncated toward zero: 1.9 becomes
            // 1. The null-forgiving reads depend on the validator having refused a null value and
            // time.
            var done = !string.IsNullOrEmpty(request.Status)
                ? await api.SetStatusBackdateManually(TmTagsParser.ParseTmStatus(request.Status), (int)request.Value!.Value, request.Time!.Value)
                : await api.SetAnalogBackdateManually(request.Analog.ParseTmAnalog(), request.Value!.Value, request.Time!.Value);
            // False from the API becomes ResponseException.
            if (!done)
                throw new ResponseException();
        }
    }
}
