/*
 * CIM scheme view that can put focus on its search text.
 */
namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ICimSchemeDocumentView : ISchemeSvgDocumentView
    {
        void FocusOnSearchText();
    }
}
