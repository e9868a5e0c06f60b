/*
 * Describes how a configuration object is edited and persisted. A provider names its data type and
 * edit method, hands out a fresh object for editing and takes the result back through one of three
 * after-edit methods. It also keeps a persistent string and has reset methods. Every editResult is
 * typed as object.
 */
using System.Windows;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Undefined, Custom, PropertyGrid and DataForm take the values 0 to 3, and every other name
    /// aliases PropertyGrid, value 2.
    /// </summary>
    public enum DataObjectEditMethod { Undefined, Custom, PropertyGrid, DataForm,
        OverwriteAll = PropertyGrid,
        Dialog = PropertyGrid,
        InPlace = PropertyGrid,
        DlgInputOK = PropertyGrid,
        PropertyNameWrappers = PropertyGrid,
        External = PropertyGrid,
        Object = PropertyGrid,
        ByElementDialog = PropertyGrid,
        View = PropertyGrid,
        Static = PropertyGrid,
        ReadFromOptionsXml = PropertyGrid,
        FromStore = PropertyGrid,
    }

    public interface IConfigurationProvider
    {
        string Key { get; }
        System.Type DataObjectType { get; }
        DataObjectEditMethod EditMethod { get; }
        string DisplayName { get; }
        double Height { get; }
        double Width { get; }
        GridLength? LabelColumnWidth { get; }
        object DataObject { get; }
        string PersistentString { get; }

        void Reset(string? persistentString = null);
        void ResetToDefaultDataObject();

        object GetNewDataObjectForEdit();
        void ReplaceInstanceAfterEdit(object editResult);
        void UpdateInstanceAfterEdit(object editResult);
        void ApplyAfterEdit(object editResult);
        void UpdatePersistentString();
    }
}
