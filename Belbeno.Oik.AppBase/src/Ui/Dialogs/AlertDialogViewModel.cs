/*
 * Non-shared MEF-exported alert dialog view model. SetOptions copies the options' text and button
 * caption onto the dialog, substituting an empty text or a default close caption for nulls, and
 * returns the dialog itself so calls can be chained.
 */
using AppBaseNs.Interfaces;
namespace AppBaseNs.Ui.Dialogs;

using System.ComponentModel.Composition;

[Export(typeof (IAlertDialog))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class AlertDialogViewModel : DialogBase, IAlertDialog
{
	public override DialogOptions GetDialogOptions() => new (DialogHeaderType.NormalHeader, false)
	{
		CloseWhenEnter = true, 
	};

	public IAlertDialog SetOptions(AlertDialogOptions options)
	{
		Content = options.Content ?? "";
		OkButtonContent = options.OkButtonContent ?? "Закрыть окно";
		return this;
	}
}
