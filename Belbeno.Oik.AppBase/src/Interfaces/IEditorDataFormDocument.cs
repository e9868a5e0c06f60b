/*
 * An editor document with a hook for data form field auto-generation.
 */
using Telerik.Windows.Controls.Data.DataForm;

namespace AppBaseNs.Interfaces
{
    public interface IEditorDataFormDocument : IEditorDocument
    {
        void OnAutoGeneratingField(AutoGeneratingFieldEventArgs ea);
    }
}
