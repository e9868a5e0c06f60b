/*
 * Requests from the topology service the traces of one equipment for the chosen trace type. It
 * returns each trace as its list of equipment ids. The call goes through TopologyRpc, which waits
 * up to five seconds for an answer and reports its absence as ServerNotConnectedException.
 */
using FluentValidation;
using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Model;

/// <summary>
/// The routes from an equipment to its voltage (or ground) sources, from the topology service: each
/// a list of equipment ids.
/// </summary>
public class QueryModelTopologyTrace
{
    public class Request : IRequest<Response>
    {
        [FromQuery(Name = "id")]
        public Guid Id { get; init; }

        /// <summary>
        /// When the query string has no tt, the initializer leaves the type as VoltageSource.
        /// </summary>
        [FromQuery(Name = "tt")]
        public TmTopologyTraceType TraceType { get; init; } = TmTopologyTraceType.VoltageSource;
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Id).NotEmpty();
            // IsInEnum rejects a number that matches no TmTopologyTraceType member, so only known
            // types reach the service.
            RuleFor(q => q.TraceType).IsInEnum();
        }
    }

    public class Response
    {
        [JsonProperty("tr")]
        public List<Dto> Traces { get; init; }

        public class Dto
        {
            [JsonProperty("eq")]
            public List<Guid> EquipmentIds { get; init; }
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
            var answer = await TopologyRpc.Invoke<MqttTopologyTraceResponseDto>(
                _userService.GetCurrentUserInfrastructure().OikDataApi,
                MqttKnownTopic.ClientReqTopologyEquipmentTraces,
                new MqttTopologyTraceRequestDto { EquipmentId = request.Id, Type = request.TraceType });
            return new Response
            {
                Traces = (answer.Traces ?? new()).Select(t => new Response.Dto { EquipmentIds = t.EquipmentIds }).ToList()
            };
        }
    }
}
