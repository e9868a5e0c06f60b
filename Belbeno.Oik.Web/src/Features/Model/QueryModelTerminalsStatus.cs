/*
 * Asks the topology service, through TopologyRpc over the data API, for the states of one
 * equipment's terminals, and returns them as plain integers. TopologyRpc turns a missing answer
 * into ServerNotConnectedException.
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
/// The topology states of an equipment's terminals, from the topology service.
/// </summary>
public class QueryModelTerminalsStatus
{
    public class Request : IRequest<Response>
    {
        [FromQuery(Name = "id")]
        public Guid Id { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            // An empty Guid fails validation, so no call is made for it.
            RuleFor(q => q.Id).NotEmpty();
        }
    }

    public class Response
    {
        [JsonProperty("st")]
        public List<int> Statuses { get; init; }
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
            var answer = await TopologyRpc.Invoke<MqttTopologyEquipmentTerminalsStatusResponseDto>(
                _userService.GetCurrentUserInfrastructure().OikDataApi,
                MqttKnownTopic.ClientReqTopologyEquipmentTerminalsStates,
                new MqttTopologyEquipmentTerminalsStatusRequestDto { EquipmentId = request.Id });
            // Each state is cast to its integer value, keeping the order the service gave.
            return new Response { Statuses = answer.Statuses.Select(s => (int)s).ToList() };
        }
    }
}
