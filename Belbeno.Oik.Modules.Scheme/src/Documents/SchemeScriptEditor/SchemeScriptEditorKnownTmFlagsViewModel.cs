/*
 * Dialog view model that lists the known TM flags and copies a chosen flag's name to the
 * clipboard. The list is filled once in the constructor, and each copy shows a toast and closes
 * the dialog.
 */
using System.Windows;
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Modules.Scheme.Model;


namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeScriptEditor;

/// <summary>
/// Окно со словарем известных флагов
/// </summary>
[Export(typeof(ISchemeScriptEditorKnownTmFlags))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeScriptEditorKnownTmFlagsViewModel : Document, ISchemeScriptEditorKnownTmFlags
{
	/// <summary>
	/// Returns the same options as the functions and properties dialogs.
	/// </summary>
	public override DialogOptions GetDialogOptions()
	{
		return SchemeDialogOptions.Default;
	}

	public List<SchemeScriptTmFlagInfo> KnownFlags { get; } = new();

	public SchemeScriptEditorKnownTmFlagsViewModel()
	{
		// The list is separate from the static catalogue, so changing it leaves highlighting
		// unaffected.
		KnownFlags.AddRange(SchemeScriptTmFlags.KnownFlags);
	}


	public void CopyToClipboard(SchemeScriptTmFlagInfo flag)
	{
		// Only the name is copied; the same names are highlighted by SchemeScriptTagger.
		Clipboard.SetText(flag.Name);
		ShowToast("Флаг скопирован в буфер обмена");
		TryClose(true);
	}
}
