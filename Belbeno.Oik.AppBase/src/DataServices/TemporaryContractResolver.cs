/*
 * A Json.NET contract resolver that renames a member called Monitors to the JSON name Sets and
 * leaves every other name to the default resolution.
 */
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace AppBaseNs.DataServices
{
    public class TemporaryContractResolver : DefaultContractResolver
    {
        private Dictionary<string, string> PropertyMappings { get; }

        public TemporaryContractResolver()
        {
            PropertyMappings = new Dictionary<string, string> { { "Monitors", "Sets" } };
        }

        protected override string ResolvePropertyName(string propertyName)
        {
            // The lookup uses the default case-sensitive comparer, so only the exact name Monitors
            // is renamed.
            if (PropertyMappings.TryGetValue(propertyName, out var resolvedName))
            {
                return resolvedName;
            }

            return base.ResolvePropertyName(propertyName);
        }
    }
}
