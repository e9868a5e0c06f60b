/*
 * Lets a data-form editor view receive its loaded view model.
 */
namespace AppBaseNs.Interfaces
{
    public interface IEditorDataFormView
    {
        void OnModelLoaded(IEditorDataFormDocument viewModel);
    }
}
