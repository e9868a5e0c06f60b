/*
 * Backs a dialog that lists the script functions the editor knows, copied once from
 * SchemeScriptFunctions at construction. It lets the user copy a function's example call to the
 * clipboard, which also shows a toast and closes the dialog with a true result.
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
/// Окно со списком реализованных в редакторе скриптов функций
/// </summary>
[Export(typeof(ISchemeScriptEditorKnownFunctions))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeScriptEditorKnownFunctionsViewModel : Document, ISchemeScriptEditorKnownFunctions
{
	public override DialogOptions GetDialogOptions()
	{
		return SchemeDialogOptions.Default;
	}

	public List<SchemeScriptFnInfo> KnownFunctions { get; } = new();

	public SchemeScriptEditorKnownFunctionsViewModel()
	{
		KnownFunctions.AddRange(SchemeScriptFunctions.KnownFunctions);
	}


	public void CopyToClipboard(SchemeScriptFnInfo function)
	{
		// The example call is copied, not the function name.
		Clipboard.SetText(function.Example);
		ShowToast("Пример вызова функции скопирован в буфер обмена");
		TryClose(true);
	}
}
