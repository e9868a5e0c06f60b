/*
 * Backs a dialog that edits a name, a function name and five argument slots, plus a Mode that
 * picks the OK caption; DoOk closes with true and DoCancel with false. The Name and FunctionName
 * setters skip unchanged values and otherwise raise notifications for themselves and for the
 * computed CanDoOk.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeBindingsEditor;

using Model;
using AppBaseNs.ShellServices;

using AppBaseNs.Interfaces;
using System.ComponentModel.Composition;
using Interfaces;
using SchemeModel;

[PartCreationPolicy(CreationPolicy.NonShared)]
[Export(typeof(ISchemeScriptBindingEditor))]
public sealed class SchemeScriptBindingEditorViewModel : Document, ISchemeScriptBindingEditor
{
    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.PlacardControl;

    private string _name;

    public string Name
    {
        get => _name;
        set
        {
            if (string.Equals(_name, value))
                return;
            _name = value;
            NotifyOfPropertyChange(nameof(CanDoOk));
            NotifyOfPropertyChange(nameof(Name));
        }
    }

    private string _functionName;

    public string FunctionName
    {
        get => _functionName;
        set
        {
            if (string.Equals(_functionName, value))
                return;
            _functionName = value;
            NotifyOfPropertyChange(nameof(CanDoOk));
            NotifyOfPropertyChange(nameof(FunctionName));
        }
    }

    /// <summary>
    /// A fixed array of five slots that start as null. The array reference cannot be replaced,
    /// writing an element raises no notification, and CanDoOk ignores the slots.
    /// </summary>
    public string[] Arguments { get; } = new string[5];

    private SchemeSpecialBindingEditorMode _mode;

    public SchemeSpecialBindingEditorMode Mode
    {
        get => _mode;
        set
        {
            if (_mode == value)
                return;
            _mode = value;
            NotifyOfPropertyChange(nameof(OkButtonContent));
            NotifyOfPropertyChange(nameof(Mode));
        }
    }

    /// <summary>
    /// Only Mode New shows the add caption.
    /// </summary>
    public string OkButtonContent => Mode == SchemeSpecialBindingEditorMode.New ? "Добавить привязку" : "Изменить данные привязки";

    /// <summary>
    /// Example: Name "S" with FunctionName null gives false, while both non-empty gives true
    /// whatever the arguments hold.
    /// </summary>
    public bool CanDoOk => !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(FunctionName);

    public void DoOk()
    {
        // Пользователь нажал OK, закрываем с положительным результатом.
        TryClose(true);
    }

    public void DoCancel()
    {
        // Пользователь нажал отмену, закрываем с отрицательным результатом.
        TryClose(false);
    }
}
