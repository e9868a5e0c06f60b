using System;

namespace AppBaseNs.InfrastructureNs
{
    public abstract partial class Infrastructure
    {
        /// <summary>Environment variables named in the arguments (%NAME%) are replaced by their values; null stays empty.</summary>
        public string ProcessServiceArguments(string arguments)
        {
            return Environment.ExpandEnvironmentVariables(arguments ?? string.Empty);
        }
    }
}
