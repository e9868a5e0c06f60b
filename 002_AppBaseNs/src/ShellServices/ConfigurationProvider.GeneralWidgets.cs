using System;
using AppBaseNs.Interfaces;

namespace AppBaseNs.ShellServices
{
    public partial class ConfigurationProvider<T>
    {
        private Action<IConfigurationProvider, T, object> _onReplaceInstance;

        /// <summary>
        /// Called when an edit replaces the settings object of a live widget, with the new object
        /// and the edit result it came from (the object read at load is taken in OnInitialize).
        /// </summary>
        public ConfigurationProvider<T> SetOnReplaceInstance(Action<IConfigurationProvider, T, object> onReplaceInstance)
        {
            _onReplaceInstance = onReplaceInstance;
            return this;
        }

        private void OnInstanceReplaced(object payload) => _onReplaceInstance?.Invoke(this, DataObject, payload);
    }
}
