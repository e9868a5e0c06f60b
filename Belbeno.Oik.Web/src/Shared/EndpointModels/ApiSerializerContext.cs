namespace Belbeno.Oik.Web.Shared.EndpointModels
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Belbeno.Oik.Web.Shared.EndpointModels.Alerts.AlertsResponse))]
    public partial class ApiSerializerContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
