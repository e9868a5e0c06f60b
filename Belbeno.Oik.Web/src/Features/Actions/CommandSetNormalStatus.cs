/*
 * Sets a status signal's normal state to On or Off, or clears it, and then checks the result. The
 * handler parses the status address, calls the data API method matching the requested enum value,
 * and reads the normal state back. If the read-back differs, it throws ResponseException, which
 * the controller turns into a 409.
 */
using FluentValidation;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandSetNormalStatus
{
    public class Request: IRequest
    {
        [JsonProperty("s")]
        public string Status { get; init; }
        
        [JsonProperty("ns")]
        public TmNormalStatus NormalStatus { get; init; }
    }
    
    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Status)
                .NotNull()
                .NotEmpty();
            
            // IsInEnum rejects numeric values that have no defined member in TmNormalStatus.
            RuleFor(q => q.NormalStatus)
                .NotNull()
                .IsInEnum();
            
        }
    }

    public class ResponseException : Exception
    {
        public ResponseException()  : base("")
        {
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
            var api = _userService.GetCurrentUserInfrastructure(false).OikDataApi;

            var tmStatus = TmTagsParser.ParseTmStatus(request.Status);

            // An enum value outside these three cases writes nothing, but the read-back below
            // still checks it.
            switch (request.NormalStatus)
            {
                case TmNormalStatus.On:
                    await api.SetStatusNormalOn(tmStatus);
                    break;
                case TmNormalStatus.Off:
                    await api.SetStatusNormalOff(tmStatus);
                    break;
                case TmNormalStatus.None:
                    await api.ClearStatusNormal(tmStatus);
                    break;
            }

            // The comparison relies on the enum's integer values matching what GetStatusNormal
            // returns; requesting On succeeds only if the read-back equals (int)TmNormalStatus.On.
            if (await api.GetStatusNormal(tmStatus) != (int)request.NormalStatus)
            {
                throw new ResponseException();
            }
            
        }
    }
}
