/*
 * Writes several measurement values in one request. Addresses and values arrive as parallel lists,
 * the validator requires both to be non-empty and of equal length, and the handler pairs them by
 * index.
 */
using FluentValidation;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Actions;

public class CommandSetAnalogs
{
    public class Request: IRequest
    {
        [JsonProperty("a")]
        public List<string>? Analogs { get; init; }
        
        [JsonProperty("v")]
        public List<float>? Values { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Analogs)
                .NotNull()
                .NotEmpty();
            
            RuleFor(q => q.Values)
                .NotNull()
                .NotEmpty();
            
            // Two addresses with three values fail with the count-mismatch message, even though
            // each list passes its own non-empty rule.
            RuleFor(q => q)
                .Must(q => q.Analogs?.Count == q.Values?.Count)
                .WithMessage("Количество значений не совпадает с количеством адресов");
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
            
            var analogList = TmTagsParser.ParseTmAnalogList(request.Analogs)!.ToList();
            
            // Position i of the parsed address list takes Values[i], so both lists must keep the
            // same order. Each address is split into its three parts for SetAnalog, and the writes
            // run one after another.
            for (int i = 0; i < analogList.Count; i++)
            {
                var (p, s, n) = analogList[i].TmAddr.GetTuple();
                await infr.OikDataApi.SetAnalog(p, s, n, request.Values![i]);
            }
        }
    }
}
