using System;
using AppBaseNs.Interfaces;

namespace AppBaseNs.ShellServices
{
    public partial class ConfigurationProvider<T>
    {
        private Action<IConfigurationProvider, T, object> _onReplaceInstance;

        /// <summary>
        /// Called whenever the settings object is replaced (loaded from the workspace, reset, or
        /// replaced after an edit), with the new object and what it came from.
        /// </summary>
        public ConfigurationProvider<T> SetOnReplaceInstance(Action<IConfigurationProvider, T, object> onReplaceInstance)
        {
            _onReplaceInstance = onReplaceInstance;
            return this;
        }

        private void OnInstanceReplaced(object payload) => _onReplaceInstance?.Invoke(this, DataObject, payload);
    }
}
