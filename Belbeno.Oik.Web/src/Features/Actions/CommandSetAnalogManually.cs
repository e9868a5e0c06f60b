/*
 * Sets one measurement to a value entered by hand. The request names the measurement by its
 * address string, the validator requires both the address and the value, and the handler parses
 * the address and passes the value and the block flag to the data API.
 */
using FluentValidation;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandSetAnalogManually
{
    public class Request: IRequest
    {
        [JsonProperty("a")]
        public string? Analog { get; init; }
        
        [JsonProperty("v")]
        public float? Value { get; init; }
        
        /// <summary>
        /// Has no short JSON name, unlike the other two properties, and a body that leaves it out
        /// gets false.
        /// </summary>
        public bool AlsoBlockManually { get; init; }
    }
    
    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Analog)
                .NotNull()
                .NotEmpty();
            
            RuleFor(q => q.Value)
                .NotNull();
            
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
            var infr = _userService.GetCurrentUserInfrastructure(false);
            
            var analog = TmTagsParser.ParseTmAnalog(request.Analog);
            
            // Value! unwraps the nullable; a null reaching this line would throw
            // InvalidOperationException, which the validator's NotNull rule is there to prevent.
            await infr.OikDataApi.SetAnalogManually(analog, request.Value!.Value, request.AlsoBlockManually);
        }
    }
}
