using System.Windows;
using AppBaseNs.Interfaces;
using Newtonsoft.Json;

namespace AppBaseNs.ShellServices
{
    /// <summary>
    /// A widget's settings object of type T, kept between sessions as a JSON string in the
    /// workspace XML (PersistentString). The editor edits a copy (GetNewDataObjectForEdit); the
    /// result replaces the instance or, for IMemberwiseUpdate objects, is merged into it.
    /// </summary>
    public partial class ConfigurationProvider<T> : IConfigurationProvider where T : class, new()
    {
        public ConfigurationProvider(string key, Type dataObjectType, DataObjectEditMethod editMethod)
        {
            Key = key;
            DataObjectType = dataObjectType;
            EditMethod = editMethod;
            DataObject = new T();
        }

        public string Key { get; }
        public Type DataObjectType { get; }
        public DataObjectEditMethod EditMethod { get; }
        public string DisplayName { get; private set; }
        public double Height { get; private set; } = double.NaN;
        public double Width { get; private set; } = double.NaN;
        public GridLength? LabelColumnWidth { get; private set; }
        public T DataObject { get; private set; }
        object IConfigurationProvider.DataObject => DataObject;
        public string PersistentString { get; private set; }

        public ConfigurationProvider<T> SetDisplayName(string displayName)
        {
            DisplayName = displayName;
            return this;
        }

        public ConfigurationProvider<T> SetSize(double width, double height)
        {
            Width = width;
            Height = height;
            return this;
        }

        public ConfigurationProvider<T> SetLabelColumnWidth(GridLength? width)
        {
            LabelColumnWidth = width;
            return this;
        }

        /// <summary>Takes the object kept in the string; an empty string gives the default object.</summary>
        public void Reset(string persistentString = null)
        {
            if (string.IsNullOrEmpty(persistentString))
            {
                ResetToDefaultDataObject();
                return;
            }
            DataObject = JsonConvert.DeserializeObject<T>(persistentString) ?? new T();
            PersistentString = persistentString;
        }

        public void ResetToDefaultDataObject()
        {
            DataObject = new T();
            PersistentString = null;
        }

        /// <summary>A copy of the current object for the editor.</summary>
        public object GetNewDataObjectForEdit() =>
            JsonConvert.DeserializeObject(JsonConvert.SerializeObject(DataObject), DataObjectType) ?? new T();

        public void ReplaceInstanceAfterEdit(object editResult)
        {
            DataObject = (T)editResult;
            UpdatePersistentString();
            _onReplaceInstance?.Invoke(this, DataObject, editResult);
        }

        public void UpdateInstanceAfterEdit(object editResult)
        {
            ((IMemberwiseUpdate)DataObject).Update(editResult);
            UpdatePersistentString();
        }

        public void ApplyAfterEdit(object editResult)
        {
            if (DataObject is IMemberwiseUpdate) UpdateInstanceAfterEdit(editResult);
            else ReplaceInstanceAfterEdit(editResult);
        }

        public void UpdatePersistentString() => PersistentString = JsonConvert.SerializeObject(DataObject);
    }
}
