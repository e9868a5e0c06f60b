using System.Reflection;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Belbeno.Oik.Web.Infrastructure.Util
{
    /// <summary>
    /// The API writes JSON with Newtonsoft (its own types name their keys with [JsonProperty]); the
    /// contract types it shares with the client name theirs with System.Text.Json's
    /// [JsonPropertyName], which this resolver reads too. Other members are camel-cased.
    /// </summary>
    public class SharedContractResolver : DefaultContractResolver
    {
        public SharedContractResolver()
        {
            NamingStrategy = new CamelCaseNamingStrategy();
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (member.GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>() == null &&
                member.GetCustomAttribute<JsonPropertyNameAttribute>() is { } name)
            {
                property.PropertyName = name.Name;
            }
            return property;
        }
    }
}
