/*
 * Confirmation dialog, exported as a new instance for each import. SetOptions copies a caller's
 * options onto the dialog's message, button captions and extra toggle, then returns the same
 * instance so calls can be chained.
 */
using AppBaseNs.Interfaces;
namespace AppBaseNs.Ui.Dialogs;

using System.ComponentModel.Composition;

[Export(typeof(IConfirmDialog))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class ConfirmDialogViewModel : DialogBase, IConfirmDialog
{
	private string _extraToggleContent;
	private bool _extraToggleValue;

	public string ExtraToggleContent
	{
		get => _extraToggleContent;
		set => this.SetPropertyValue(ref _extraToggleContent, value);
	}

	public bool ExtraToggleValue
	{
		get => _extraToggleValue;
		set => this.SetPropertyValue(ref _extraToggleValue, value);
	}

	public override DialogOptions GetDialogOptions() => new(DialogHeaderType.NormalHeader, false)
	{
		CloseWhenEnter = true,
	};

	/// <summary>
	/// Null content becomes empty text; null button captions keep the defaults.
	/// </summary>
	public IConfirmDialog SetOptions(ConfirmDialogOptions options)
	{
		Content = options.Content ?? "";
		OkButtonContent = options.OkButtonContent ?? "ОК";
		CancelButtonContent = options.CancelButtonContent ?? "Отмена";
		// Unlike the captions above, a null toggle caption is stored as null, with no fallback.
		ExtraToggleContent = options.ExtraToggleContent;
		// Each SetOptions call resets the toggle to the caller's default, discarding any earlier
		// value.
		ExtraToggleValue = options.ExtraToggleDefaultValue;
		return this;
	}
}
