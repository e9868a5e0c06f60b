/*
 * Returns the current user's saved column layouts for two grids. One query fetches both oik_uiitem
 * rows owned by the user as XML text and keys them by id. Each grid's XML is then turned into a
 * list of columns. A grid with no row, or an empty XML value, gets an empty list.
 */
using System.Xml.Linq;
using Dapper;
using Belbeno.Oik.Web.Infrastructure.Services;
using MediatR;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Settings;

/// <summary>
/// The columns of the alerts and events-archive grids as the user saved them (oik_uiitem, where the
/// desktop client keeps its grid layouts); a grid without a saved layout keeps the client's default
/// columns.
/// </summary>
public class QueryGridSettings
{
    public class Request : IRequest<Response>
    {
    }

    public class Response
    {
        /// <summary>
        /// Starts as an empty list, so "al" and "ev" are always arrays, never null.
        /// </summary>
        [JsonProperty("al")]
        public List<Dto> Alerts { get; init; } = new();
        [JsonProperty("ev")]
        public List<Dto> EventsArchive { get; init; } = new();

        public class Dto
        {
            [JsonProperty("un")]
            public string UniqueName { get; init; }
            /// <summary>
            /// An absent IsVisible attribute reads as true.
            /// </summary>
            [JsonProperty("v")]
            public bool IsVisible { get; init; }
            [JsonProperty("ix")]
            public int DisplayIndex { get; init; }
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
            // Only the user's id is used, as the row owner.
            var user = _userService.GetCurrentUserInfo();
            using var sql = _userService.GetCurrentUserInfrastructure(false).CreateOikSqlConnection();
            await sql.OpenAsync(cancellationToken);
            // The casts xml1::text so the XML comes back as a string. ToDictionary throws if the
            // user owns two rows with the same id.
            var items = (await sql.DbConnection.QueryAsync<(string Id, string Xml)>(
                    "SELECT id, xml1::text FROM oik_uiitem WHERE ownerid = @UserId AND id IN ('AlertsGridSettings', 'ArchEventsGridSettings')",
                    new { UserId = user.Id }))
                .ToDictionary(i => i.Id, i => i.Xml);
            // Each grid's XML is parsed independently. For example, <Grid><Column
            // UniqueName="Time" DisplayIndex="2"/></Grid> gives one Dto: UniqueName "Time",
            // IsVisible true, DisplayIndex 2. Only direct Column children of the root count, and
            // malformed XML makes XElement.Parse throw.
            return new Response
            {
                Alerts = Columns(items.GetValueOrDefault("AlertsGridSettings")),
                EventsArchive = Columns(items.GetValueOrDefault("ArchEventsGridSettings")),
            };
        }

        /// <summary>The columns of a saved layout: &lt;Grid&gt;&lt;Column UniqueName DisplayIndex IsVisible/&gt;...</summary>
        private static List<Response.Dto> Columns(string xml) =>
            string.IsNullOrEmpty(xml)
                ? new()
                : XElement.Parse(xml).Elements("Column").Select(c => new Response.Dto
                {
                    UniqueName = (string)c.Attribute("UniqueName"),
                    IsVisible = (bool?)c.Attribute("IsVisible") ?? true,
                    DisplayIndex = (int?)c.Attribute("DisplayIndex") ?? 0,
                }).ToList();
    }
}
