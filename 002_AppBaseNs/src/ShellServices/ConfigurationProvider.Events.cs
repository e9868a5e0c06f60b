using AppBaseNs.Interfaces;

namespace AppBaseNs.ShellServices
{
    public partial class ConfigurationProvider<T>
    {
        private Action<IConfigurationProvider, T, object> _onReplaceInstance;

        /// <summary>Called after an edit replaced the settings object: the provider, the new object, the edit result.</summary>
        public ConfigurationProvider<T> SetOnReplaceInstance(Action<IConfigurationProvider, T, object> onReplaceInstance)
        {
            _onReplaceInstance = onReplaceInstance;
            return this;
        }
    }
}
