/*
 * View that receives the property grid editor document through OnModelLoaded.
 */
namespace AppBaseNs.Interfaces
{
    public interface IPropertyGridEditorView
    {
        void OnModelLoaded(IPropertyGridEditorDocument viewModel);
    }
}
