/*
 * Exported per request (NonShared), this view model asks the user for one TM address as text.
 * Every assignment to StringValue after the first is parsed by TmAddr.TryParse with the configured
 * TmType. Success publishes the address through the read-only Value. Failure clears Value and
 * throws. SetOptions fills the content, the button captions and the initial text.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Tin.Core;
using Belbeno.Oik.Utils;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs
{
  [Export(typeof(IPromptTmAddrDialog))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class PromptTmAddrDialogViewModel : DialogBase, IPromptTmAddrDialog
  {
    #region Свойства и поля - Реализация IPromptTmAddrDialog

    bool _isFirst = true;
    TmType _tmType;

    string _stringValue;
    public string StringValue
    {
      get => _stringValue;
      set 
      {
        this.SetPropertyValue(ref _stringValue, value, nameof(StringValue));
        // Пустое значение после создания диалога - мы НЕ проверяем, значение делаем null
        if (_isFirst)
        {
          _isFirst = false;
          return;
        }

        if (!TmAddr.TryParse(StringValue, out var tmAddr, _tmType)) 
        {
          Value = null;
          throw new BelbenoException("Некорректный ТМ-адрес");
        }
        Value = tmAddr;
        _isFirst = false;
      }
    }

    TmAddr _value;
    public TmAddr Value
    {
      get => _value;
      private set => this.SetPropertyValue(ref _value, value, nameof(Value));
    }

    public override DialogOptions GetDialogOptions()
      => new DialogOptions(DialogHeaderType.NormalHeader, false) 
      {
        CloseWhenEnter = true,
      };

    public IPromptTmAddrDialog SetOptions(PromptTmAddrDialogOptions options)
    {
      Content = options.Content;
      OkButtonContent = options.OkButtonContent ?? "ОК";
      CancelButtonContent = options.CancelButtonContent ?? "Отмена";
      // This is the first assignment, so the _isFirst check skips it, and a default address is not
      // parsed into Value here.
      StringValue = options.DefaultValue?.ToString();
      _tmType = options.TmType;
      return this;
    }

    #endregion
  }
}
