/*
 * Keeps a prompt dialog's parallel arrays of labels and entered values. SetOptions copies the
 * caller's options onto the dialog, falls back to default button captions, and returns the same
 * instance so configuration can be chained.
 */
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core;
using AppBaseNs.Interfaces;


namespace AppBaseNs.Ui.Dialogs
{
  public class PromptStringsBaseDialogViewModel : DialogBase, IPromptStringsBaseDialog
  {
    #region Свойства и поля - Реализация IPromptStringsBaseDialog

    string[] _labels;
    public string[] Labels
    {
      get => _labels;
      set => this.SetPropertyValue(ref _labels, value, nameof(Labels));
    }

    string[] _values;
    public string[] Values
    {
      get => _values;
      set => this.SetPropertyValue(ref _values, value, nameof(Values));
    }

    public override DialogOptions GetDialogOptions()
      => new DialogOptions(DialogHeaderType.NormalHeader, false)
      {
        CloseWhenEnter = true
      };

    public IPromptStringsBaseDialog SetOptions(PromptStringsDialogOptions options)
    {
      Labels = options.Labels;
      OkButtonContent = options.OkButtonContent ?? "ОК";
      CancelButtonContent = options.CancelButtonContent ?? "Отмена";
      // Without default values, a four-element array of nulls is created, whatever the number of
      // labels.
      Values = options.DefaultValues ?? new string[4];
      return this;
    }

    #endregion
  }
}
