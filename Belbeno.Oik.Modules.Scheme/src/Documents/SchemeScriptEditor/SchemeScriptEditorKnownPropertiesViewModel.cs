/*
 * Backs a dialog that lists the known script properties, filled once from SchemeScriptProperties
 * at construction. Picking one copies its name to the clipboard, shows a toast and closes the
 * dialog with a true result.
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
/// Окно со словарем известных свойств
/// </summary>
[Export(typeof(ISchemeScriptEditorKnownProperties))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeScriptEditorKnownPropertiesViewModel : Document, ISchemeScriptEditorKnownProperties
{
	public override DialogOptions GetDialogOptions()
	{
		return SchemeDialogOptions.Default;
	}

	public List<SchemeScriptPropInfo> KnownProperties { get; } = new();

	public SchemeScriptEditorKnownPropertiesViewModel()
	{
		// The entries go into this instance's own list, so adding to or removing from
		// KnownProperties does not alter the shared source list.
		KnownProperties.AddRange(SchemeScriptProperties.KnownProperties);
	}


	public void CopyToClipboard(SchemeScriptPropInfo property)
	{
		Clipboard.SetText(property.Name);
		ShowToast("Имя свойство скопировано в буфер обмена");
		TryClose(true);
	}
}
