using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;

namespace Belbeno.Oik.Web.Infrastructure.Util
{
    /// <summary>
    /// The web client sends every call as a POST with its request as a JSON body (the shared
    /// EndpointData descriptors), while the queries here are GETs that read their query string. A
    /// GET-only action also answers a POST, and the body's fields stand in for the query's.
    /// </summary>
    public class ClientPostConvention : IActionModelConvention
    {
        public void Apply(ActionModel action)
        {
            foreach (var selector in action.Selectors)
            {
                var constraint = selector.ActionConstraints.OfType<HttpMethodActionConstraint>().FirstOrDefault();
                if (constraint == null || !constraint.HttpMethods.SequenceEqual(new[] { HttpMethods.Get }))
                    continue;
                var methods = new[] { HttpMethods.Get, HttpMethods.Post };
                selector.ActionConstraints.Remove(constraint);
                selector.ActionConstraints.Add(new HttpMethodActionConstraint(methods));
                var metadata = selector.EndpointMetadata.OfType<HttpMethodMetadata>().ToList();
                foreach (var m in metadata) selector.EndpointMetadata.Remove(m);
                selector.EndpointMetadata.Add(new HttpMethodMetadata(methods));
            }
        }
    }

    /// <summary>
    /// The JSON body of such a POST as query values: arrays joined by commas, the way the query
    /// strings carry address and id lists; names match in any case, as in a query string.
    /// </summary>
    public class JsonBodyQueryValueProviderFactory : IValueProviderFactory
    {
        public async Task CreateValueProviderAsync(ValueProviderFactoryContext context)
        {
            var request = context.ActionContext.HttpContext.Request;
            if (!HttpMethods.IsPost(request.Method) || request.ContentType?.Contains("json") != true)
                return;
            if (context.ActionContext.ActionDescriptor.Parameters.Any(p => p.BindingInfo?.BindingSource == BindingSource.Body))
                return;

            using var reader = new StreamReader(request.Body);
            var body = await reader.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(body) || JToken.Parse(body) is not JObject json)
                return;

            var values = new Dictionary<string, StringValues>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var property in json.Properties())
            {
                values[property.Name] = property.Value switch
                {
                    JArray array => string.Join(",", array.Select(ToText)),
                    { Type: JTokenType.Null } => StringValues.Empty,
                    var value => ToText(value),
                };
            }
            context.ValueProviders.Add(new QueryStringValueProvider(BindingSource.Query, new QueryCollection(values), CultureInfo.InvariantCulture));
        }

        private static string ToText(JToken token) => token.Type switch
        {
            JTokenType.Date => token.Value<System.DateTime>().ToString("o"),
            JTokenType.Boolean => token.Value<bool>() ? "true" : "false",
            JTokenType.String => token.Value<string>(),
            _ => token.ToString(Newtonsoft.Json.Formatting.None),
        };
    }
}
