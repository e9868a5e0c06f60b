/*
 * Confirmation dialog asking whether to save changes before closing, with save, discard and cancel
 * buttons whose captions come from SetOptions. DoSave and DoDiscard both close the dialog with
 * true and record the choice in IsSaveSelected, so the caller reads that flag to tell them apart.
 */
using AppBaseNs.Interfaces;
using System.ComponentModel.Composition;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Dialogs;

/// <summary>
/// Диалоговое окно с подвтерждением сохранения: [Сохранить]/[Не сохранять]/[Отмена]
/// </summary>
[Export(typeof(IConfirmSaveDialog))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class ConfirmSaveDialogViewModel : DialogBase, IConfirmSaveDialog
{
  private string? _saveButtonContent;
  private string? _discardButtonContent;
  private bool _isSaveSelected;

  public override DialogOptions GetDialogOptions()
  => new DialogOptions(DialogHeaderType.NormalHeader, false)
  {
    CloseWhenEnter = true,
  };

  public string? SaveButtonContent
  {
    get => _saveButtonContent;
    set => this.SetPropertyValue(ref _saveButtonContent, value);
  }

  public string? DiscardButtonContent
  {
    get => _discardButtonContent;
    set => this.SetPropertyValue(ref _discardButtonContent, value);
  }

  public bool IsSaveSelected
  {
    get => _isSaveSelected;
    set => this.SetPropertyValue(ref _isSaveSelected, value);
  }

  /// <summary>
  /// Any value left null in the options falls back to a built-in Russian caption; returns this so
  /// the call can be chained.
  /// </summary>
  public IConfirmSaveDialog SetOptions(ConfirmSaveDialogOptions options)
  {
    Content = options.Content ?? "Сохранить изменения перед закрытием страницы?";
    SaveButtonContent = options.SaveButtonContent ?? "Сохранить";
    DiscardButtonContent = options.DiscardButtonContent ?? "Не сохранять";
    CancelButtonContent = options.CancelButtonContent ?? "Отмена";
    return this;
  }

  public void DoSave()
  {
    IsSaveSelected = true;
    TryClose(true);
  }

  public void DoDiscard()
  {
    IsSaveSelected = false;
    // Sets the flag to false explicitly, so a dialog instance that was earlier set to save reports
    // discard correctly.
    TryClose(true);
  }
}
