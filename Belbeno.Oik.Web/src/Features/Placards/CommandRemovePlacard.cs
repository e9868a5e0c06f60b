/*
 * Handles a request to delete an active placard by id. It runs the DELETE on the current user's
 * SQL connection and throws NotFoundException when no row was removed. Only after a row was
 * removed and the connection disposed does it publish the removal, with the request's equipment
 * name, through the infrastructure's data API.
 */
using Dapper;
using FluentValidation;
using Belbeno.Oik.Web.Infrastructure.Models;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Placards;

/// <summary>
/// Takes a placard down; 404 when it is gone.
/// </summary>
public class CommandRemovePlacard
{
    public class Request : IRequest
    {
        [JsonProperty("id")] public Guid Id { get; init; }
        [JsonProperty("eq")] public string EquipmentName { get; init; }
    }

    public class RequestValidator : AbstractValidator<Request>
    {
        public RequestValidator()
        {
            RuleFor(q => q.Id).NotEmpty();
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
            var infr = _userService.GetCurrentUserInfrastructure();
            using (var sql = infr.CreateOikSqlConnection())
            {
                await sql.OpenAsync(cancellationToken);
                // ExecuteAsync returns the affected row count, so 0 means no active placard had
                // this id and nothing is published.
                if (await sql.DbConnection.ExecuteAsync("DELETE FROM oik_placards_active WHERE id = @Id", new { request.Id }) == 0)
                    throw new NotFoundException();
            }
            // The equipment name comes from the request as sent and is not checked against the
            // deleted row.
            await PlacardsPublisher.PublishRemoved(infr.OikDataApi, request.Id, request.EquipmentName);
        }
    }
}
