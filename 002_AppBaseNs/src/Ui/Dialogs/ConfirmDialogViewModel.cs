using AppBaseNs.Interfaces;
using System.ComponentModel.Composition;

namespace AppBaseNs.Ui.Dialogs;

/// <summary>
/// Диалоговое окно с подтверждением: [ОК]/[Отмена], с необязательным переключателем.
/// </summary>
[Export(typeof(IConfirmDialog))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class ConfirmDialogViewModel : DialogBase, IConfirmDialog
{
  private string _extraToggleContent;
  private bool _extraToggleValue;

  public override DialogOptions GetDialogOptions()
  => new DialogOptions(DialogHeaderType.NormalHeader, false)
  {
    CloseWhenEnter = true,
  };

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

  public IConfirmDialog SetOptions(ConfirmDialogOptions options)
  {
    Content = options.Content ?? "";
    OkButtonContent = options.OkButtonContent ?? "ОК";
    CancelButtonContent = options.CancelButtonContent ?? "Отмена";
    ExtraToggleContent = options.ExtraToggleContent;
    ExtraToggleValue = options.ExtraToggleDefaultValue;
    return this;
  }
}
