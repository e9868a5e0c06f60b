/*
 * Acknowledges a batch of statuses and measurements through the current user's data API. The
 * request carries two optional lists of address strings, and the validator requires at least one
 * of them to be non-empty. The handler parses each list and acknowledges the entries one at a
 * time.
 */
using FluentValidation;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandAck
{
    public class Request: IRequest
    {
        [JsonProperty("s")]
        public List<string>? Statuses { get; init; }
        
        [JsonProperty("a")]
        public List<string>? Analogs { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // Either list alone is enough: Statuses with one entry and Analogs null passes, while
            // both null or both empty fails with the message below.
            RuleFor(q => q)
                .Must(q => !q.Statuses.IsNullOrEmpty() || !q.Analogs.IsNullOrEmpty())
                .WithMessage("Требуется задать хотя бы один сигнал или измерение");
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
            
            var statuses = TmTagsParser.ParseTmStatusList(request.Statuses);
            var analogs = TmTagsParser.ParseTmAnalogList(request.Analogs);

            // Acks are awaited one after another, statuses before analogs, so an exception from
            // one stops all the entries after it.
            foreach (var s in statuses)
            {
                await infr.OikDataApi.AckStatus(s);
            }

            foreach (var a in analogs)
            {
                await infr.OikDataApi.AckAnalog(a);
            }
            
        }
    }
}
