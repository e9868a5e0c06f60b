using AppBaseNs.Interfaces;

namespace AppBaseNs.ShellServices
{
    public partial class ConfigurationProvider<T>
    {
        private Action<IConfigurationProvider, T, object> _onReplaceInstance;

        /// <summary>
        /// The handler runs each time an edit replaces the settings object: with this provider,
        /// the new object and the edit result it came from.
        /// </summary>
        public ConfigurationProvider<T> SetOnReplaceInstance(Action<IConfigurationProvider, T, object> handler)
        {
            _onReplaceInstance = handler;
            return this;
        }
    }
}
