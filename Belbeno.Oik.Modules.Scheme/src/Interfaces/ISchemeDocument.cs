/*
 * Main scheme document, which adds to the shared SVG/CIM document a scheme id, voltage level
 * names, multi-selection, technical bindings, placards, search, edit mode, saving to file and side
 * catalog navigation. The two binding update methods are asynchronous and take different inputs, a
 * Tob or a TmTechObject. Callers should await the returned Task before relying on the refreshed or
 * reopened editor.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeDocument : ISchemeSvgCimDocument
    {
        int SchemeId { get; }
        bool UsesParentBindings { get; }
        List<string> GetAllVoltageLevelsNames();
        /// <summary>
        /// The elements picked one by one (Ctrl+click in edit mode) or by MultiSelectElementsById, as the
        /// IEC 61850 tree editor binds them.
        /// </summary>
        List<Element> GetMultiSelectedElements();
        /// <summary>
        /// Selects elements by id, and the selection is read back through GetMultiSelectedElements.
        /// </summary>
        void MultiSelectElementsById(List<int> ids);
        Task UpdateBindingsAndRefreshEditor(Tob tob);
        void AddTechBinding(Tob tob, TobBinding binding);
        void DeleteTechBinding(Tob tob, TobBinding binding);
        void StartMovingPlacard(ElementPlacard placard);
        List<SearchResult> FindElementsBySearch(string searchText, bool isSearchCaseSensitive, bool isSearchWholeWord);
        bool TryFocusOnElement(Element element);
        void ToggleTm();
        void EnterEditMode();
        void ExitEditMode();
        void SaveSchemeToFile();
        void SaveSchemeVisibleFragmentToFile();
        void OpenNewSchemeFromSideCatalog(VarKey key);
        Task UpdateBindingsAndReOpenEditor(TmTechObject tmTechObject);
    }
}
