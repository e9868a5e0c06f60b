/*
 * Backs a dialog that edits a name, a process file name and arguments, plus a Mode that picks the
 * OK caption; DoOk closes with true and DoCancel with false. Setters skip unchanged values and
 * otherwise raise notifications, including one for CanDoOk, which is computed from Name and
 * ProcessFilename.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeBindingsEditor;

using Model;
using AppBaseNs.ShellServices;

using AppBaseNs.Interfaces;
using System.ComponentModel.Composition;
using Interfaces;
using SchemeModel;

[PartCreationPolicy(CreationPolicy.NonShared)]
[Export(typeof(ISchemeProcessBindingEditor))]
public sealed class SchemeProcessBindingEditorViewModel : Document, ISchemeProcessBindingEditor
{
    public override DialogOptions GetDialogOptions() => SchemeDialogOptions.PlacardControl;

    private string _name;

    public string Name
    {
        get => _name;
        set
        {
            // string.Equals compares ordinally and treats two nulls as equal, so re-entering the
            // same text raises nothing.
            if (string.Equals(_name, value))
                return;
            _name = value;
            NotifyOfPropertyChange(nameof(CanDoOk));
            NotifyOfPropertyChange(nameof(Name));
        }
    }

    private string _processFilename;

    public string ProcessFilename
    {
        get => _processFilename;
        set
        {
            if (string.Equals(_processFilename, value))
                return;
            _processFilename = value;
            NotifyOfPropertyChange(nameof(CanDoOk));
            NotifyOfPropertyChange(nameof(ProcessFilename));
        }
    }

    private string _processArguments;

    public string ProcessArguments
    {
        get => _processArguments;
        set
        {
            if (string.Equals(_processArguments, value))
                return;
            _processArguments = value;
            // ProcessArguments is not read by CanDoOk, so only its own notification is raised, and
            // empty arguments still allow OK.
            NotifyOfPropertyChange(nameof(ProcessArguments));
        }
    }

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
    /// Mode New shows the add caption; every other mode shows the change caption.
    /// </summary>
    public string OkButtonContent => Mode == SchemeSpecialBindingEditorMode.New ? "Добавить привязку" : "Изменить данные привязки";

    /// <summary>
    /// Example: Name "X" with ProcessFilename "" gives false.
    /// </summary>
    public bool CanDoOk => !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(ProcessFilename);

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
