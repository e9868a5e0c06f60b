namespace Belbeno.Oik.Web.ClientX;

public static class Constants
{
    /// <summary>The named HTTP client that calls the API (on the host the client was served from).</summary>
    public const string HttpClientName_Api = "Api";
}
