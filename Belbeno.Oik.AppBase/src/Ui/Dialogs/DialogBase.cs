using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace AppBaseNs.Ui.Dialogs;

/// <summary>
/// A document shown as a dialog: its message and button captions, and Ok/Cancel. DoOk closes
/// with true once ValidateOk and the caller's validation handler pass and OnOkBegin has run; DoCancel closes with false.
/// </summary>
public abstract class DialogBase : Document, IDialogDocument
{
    private string _content;
    private string _okButtonContent = "ОК";
    private string _cancelButtonContent = "Отмена";

    public string Content
    {
        get => _content;
        set { _content = value; NotifyOfPropertyChange(); }
    }

    public string OkButtonContent
    {
        get => _okButtonContent;
        set { _okButtonContent = value; NotifyOfPropertyChange(); }
    }

    public string CancelButtonContent
    {
        get => _cancelButtonContent;
        set { _cancelButtonContent = value; NotifyOfPropertyChange(); }
    }

    /// <summary>The caller's check of the entered data (SetValidationHandler); Ok is refused while it gives false.</summary>
    internal Func<bool> ValidationHandler { get; set; }

    /// <summary>Whether the entered data allow closing with Ok.</summary>
    protected virtual bool ValidateOk() => true;

    /// <summary>Runs after ValidateOk passed, before the dialog closes with Ok.</summary>
    public virtual void OnOkBegin() { }

    public void DoOk()
    {
        if (!ValidateOk() || ValidationHandler?.Invoke() == false) return;
        OnOkBegin();
        TryClose(true);
    }

    public void DoCancel() => TryClose(false);
}
