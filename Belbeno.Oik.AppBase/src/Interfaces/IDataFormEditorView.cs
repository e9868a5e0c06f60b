/*
 * View and document pair for a data form editor; the document receives the auto-generating field
 * events.
 */
using Telerik.Windows.Controls.Data.DataForm;

namespace AppBaseNs.Interfaces
{
    public interface IDataFormEditorView
    {
        void OnModelLoaded(IDataFormEditorDocument viewModel);
    }

    public interface IDataFormEditorDocument : IEditorDocument
    {
        void OnAutoGeneratingField(AutoGeneratingFieldEventArgs ea);
    }
}
