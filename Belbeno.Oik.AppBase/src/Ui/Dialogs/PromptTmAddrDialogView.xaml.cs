using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs
{
  public partial class PromptTmAddrDialogView : IDialogSupport
  {
    #region Конструктор

    public PromptTmAddrDialogView()
    {
      InitializeComponent();
    }

    #endregion

    #region Реализация IDialogSupport

    /// <summary>
    /// Focus and caret are set on every render, so the caret goes to the end of the text each time
    /// the view is redrawn.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);
      // Фокус в текстовое поле при отображении
      Value.Focus();
      Value.CaretIndex = Value.Text.Length;
    }

    public bool IsNoExitByOk => false;

    // Вызывается на выполнении команды Ok
    public void OnOkBegin()
    {
      // Pushes the typed text to StringValue before Ok is handled, so the setter validates it even
      // if the box never lost focus.
      BindingOperations.GetBindingExpression(Value, TextBox.TextProperty)?.UpdateSource();
    }

    // Есть ли ошибки валидации
    public bool HasErrors()
    {
      // Errors come from the setter exceptions, which ValidatesOnExceptions turns into validation
      // errors.
      return Validation.GetHasError(Value);
    }

    // Отображение исключения. Если false, исключение уходит в catch
    public bool ShowException(Exception exception)
    {
      // Returning false hands the exception on instead of showing it here.
      return false;
    }
    #endregion
  }
}
