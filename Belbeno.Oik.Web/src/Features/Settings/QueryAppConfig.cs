/*
 * Returns the web client's layout read from the "AppConfig" configuration section. The handler
 * binds that section onto the Response class and returns it as a completed task, with no database
 * or remote call. The JsonProperty names only shape the output. Binding matches configuration keys
 * to the C# property names, e.g. AppConfig:HomePageUri, AppConfig:MainMenu:Location or
 * AppConfig:TopPanels:0:LeftWidgets:0:Type.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Belbeno.Oik.Web.Features.Settings;

/// <summary>
/// The web client's layout as this host is configured (section "AppConfig": home page, main menu,
/// top panels); what is not set keeps the client's defaults.
/// </summary>
public class QueryAppConfig
{
    public class Request : IRequest<Response>
    {
    }

    /// <summary>
    /// Serves both as the binding target for configuration and as the JSON sent to the client.
    /// </summary>
    public class Response
    {
        [JsonProperty("home")]
        public string HomePageUri { get; set; }
        [JsonProperty("menu")]
        public MainMenuDto MainMenu { get; set; }
        [JsonProperty("top")]
        public List<PanelDto> TopPanels { get; set; }

        public class MainMenuDto
        {
            [JsonProperty("loc")]
            public int Location { get; set; }
        }

        /// <summary>
        /// Each panel has three widget lists, for the left, centre and right. A list that is not
        /// configured stays null.
        /// </summary>
        public class PanelDto
        {
            [JsonProperty("hm")]
            public bool IsHiddenOnMobile { get; set; }
            [JsonProperty("l")]
            public List<WidgetDto> LeftWidgets { get; set; }
            [JsonProperty("c")]
            public List<WidgetDto> CenterWidgets { get; set; }
            [JsonProperty("r")]
            public List<WidgetDto> RightWidgets { get; set; }
        }

        /// <summary>
        /// Configuration may leave out any field. An unset Width or IsHiddenOnMobile binds as 0 or
        /// false.
        /// </summary>
        public class WidgetDto
        {
            [JsonProperty("t")]
            public string Type { get; set; }
            [JsonProperty("w")]
            public int Width { get; set; }
            [JsonProperty("hm")]
            public bool IsHiddenOnMobile { get; set; }
            [JsonProperty("ic")]
            public CustomIconDto CustomIcon { get; set; }
            [JsonProperty("u")]
            public string Uri { get; set; }
            [JsonProperty("d")]
            public string Data { get; set; }
        }

        public class CustomIconDto
        {
            [JsonProperty("url")]
            public string Url { get; set; }
            [JsonProperty("title")]
            public string Title { get; set; }
        }
    }

    public class Handler : IRequestHandler<Request, Response>
    {
        private readonly IConfiguration _configuration;

        public Handler(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<Response> Handle(Request request, CancellationToken cancellationToken)
            => Task.FromResult(_configuration.GetSection("AppConfig").Get<Response>() ?? new Response());
    }
}
