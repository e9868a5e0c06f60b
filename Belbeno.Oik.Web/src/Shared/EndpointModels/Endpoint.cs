using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Belbeno.Oik.Web.Shared.Models;

namespace Belbeno.Oik.Web.Shared.EndpointModels;

/// <summary>
/// Describes one API endpoint for both sides: its route (the server's template), the URI the client
/// calls, the HTTP method, the permission it needs and how long its answer may be cached.
/// </summary>
public abstract class Endpoint
{
    public abstract string Route { get; }

    public virtual string RequestUri => Route;

    /// <summary>The client sends every call as a POST with the request as its JSON body.</summary>
    public virtual HttpMethod HttpMethod => HttpMethod.Post;

    public virtual HttpMethod AlternativeHttpMethod => null;

    public virtual UserPermissions RequiredPermission => UserPermissions.None;

    /// <summary>Seconds; 0 means not cached.</summary>
    public virtual int CacheDuration => 0;

    public virtual string ResponseType => "application/json";

    public virtual string ContentType => "application/json";

    public string GetUrl() => RequestUri;

    internal static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    internal static T Deserialize<T>(string content) where T : EndpointResponse
    {
        return string.IsNullOrEmpty(content) ? null : JsonSerializer.Deserialize<T>(content, JsonOptions);
    }
}

public abstract class EndpointData<TRequest, TResponse> : Endpoint
    where TRequest : EndpointRequest
    where TResponse : EndpointResponse
{
    public TRequest Request { get; set; }

    public TResponse Response { get; set; }

    public string GetRequestContent() => Request?.ToJson();

    public void SetResponseContent(string content) => Response = Deserialize<TResponse>(content);
}

public abstract class EndpointWithoutRequestData<TResponse> : Endpoint
    where TResponse : EndpointResponse
{
    public TResponse Response { get; set; }

    public void SetResponseContent(string content) => Response = Deserialize<TResponse>(content);
}

public abstract class EndpointWithoutResponseData<TRequest> : Endpoint
    where TRequest : EndpointRequest
{
    public override HttpMethod HttpMethod => HttpMethod.Post;

    public TRequest Request { get; set; }

    public string GetRequestContent() => Request?.ToJson();
}

/// <summary>
/// An endpoint whose answer is raw content (a file, or JSON the caller parses itself).
/// </summary>
public abstract class EndpointWithBytesResponseData<TRequest> : Endpoint
    where TRequest : EndpointRequest
{
    public override string ResponseType => "application/octet-stream";

    public TRequest Request { get; set; }

    public byte[] Response { get; set; }

    public string GetRequestContent() => Request?.ToJson();

    public void SetResponseContent(byte[] content) => Response = content;
}

public abstract class EndpointRequest
{
    public string ToJson() => JsonSerializer.Serialize(this, GetType(), Endpoint.JsonOptions);

    /// <summary>
    /// The request's public properties by their lower-case names, with unset (null) ones left out.
    /// </summary>
    public virtual Dictionary<string, string> ToDictionary()
    {
        var result = new Dictionary<string, string>();
        foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var value = property.GetValue(this);
            if (value is null) continue;
            result[property.Name.ToLowerInvariant()] = value switch
            {
                DateTime dt => dt.ToString("o"),
                bool b => b ? "true" : "false",
                System.Collections.IEnumerable list and not string => string.Join(",", list.Cast<object>()),
                _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)
            };
        }
        return result;
    }

    public string ToQueryString()
    {
        var pairs = ToDictionary()
            .Where(kv => kv.Value is not null)
            .Select(kv => $"{Uri.EscapeDataString(kv.Key)}={Uri.EscapeDataString(kv.Value)}")
            .ToList();
        return pairs.Count == 0 ? string.Empty : "?" + string.Join("&", pairs);
    }
}

public class EmptyEndpointRequest : EndpointRequest
{
}

/// <summary>A request the API answers without a signed-in user.</summary>
public class AnonymousEndpointRequest : EndpointRequest
{
}

public abstract class EndpointResponse
{
}

/// <summary>
/// The error body the API sends with a refusal: the field errors by name; the general one is
/// stored under an empty key.
/// </summary>
public class EndpointErrorResponseData
{
    public const string GeneralErrorKey = "";

    [JsonPropertyName("errors")] public Dictionary<string, string[]> Errors { get; set; } = new();

    public string GetGeneralErrorValue()
    {
        return Errors != null && Errors.TryGetValue(GeneralErrorKey, out var values) && values is { Length: > 0 }
            ? string.Join(" ", values)
            : null;
    }
}
