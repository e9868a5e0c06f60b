/*
 * Script editor view, which takes its model and theme and sets and returns the script text.
 */
using AppBaseNs.DataPresentation;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeScriptEditorView
    {
        void OnModelLoaded(ISchemeScriptEditorDocument viewModel);
        void SetTheme(SettingsTheme themeId);
        void SetScript(string script);
        string GetScript();
    }
}
