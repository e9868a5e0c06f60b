/*
 * A notification can pass one of these shared instances instead of allocating new args each time.
 * PropertyChangedEventArgs cannot be changed after it is built, so sharing one across raises
 * changes nothing a handler sees.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsManager
{
    /// <summary>
    /// Cached property changed event args of the documents manager (as the frequency control's R),
    /// one per property it notifies.
    /// </summary>
    internal static class PropertyChangedArgs
    {
        /// <summary>
        /// Each string must equal the notified property's name exactly, case included, or bindings
        /// on that property do not refresh.
        /// </summary>
        internal static readonly PropertyChangedEventArgs BusyContent = new PropertyChangedEventArgs("BusyContent");
        internal static readonly PropertyChangedEventArgs DocumentsView = new PropertyChangedEventArgs("DocumentsView");
        internal static readonly PropertyChangedEventArgs EffectiveLinkTarget = new PropertyChangedEventArgs("EffectiveLinkTarget");
        internal static readonly PropertyChangedEventArgs FilterDocumentType = new PropertyChangedEventArgs("FilterDocumentType");
        internal static readonly PropertyChangedEventArgs FilterName = new PropertyChangedEventArgs("FilterName");
        internal static readonly PropertyChangedEventArgs HasAnyFilter = new PropertyChangedEventArgs("HasAnyFilter");
        internal static readonly PropertyChangedEventArgs IsBusy = new PropertyChangedEventArgs("IsBusy");
        internal static readonly PropertyChangedEventArgs IsEditMode = new PropertyChangedEventArgs("IsEditMode");
        internal static readonly PropertyChangedEventArgs TagsScreen = new PropertyChangedEventArgs("TagsScreen");
    }
}
