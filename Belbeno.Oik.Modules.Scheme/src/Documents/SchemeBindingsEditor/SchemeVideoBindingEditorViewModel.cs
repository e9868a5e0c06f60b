/*
 * Backs a dialog that edits a Name and a Uri, plus a Mode that picks the OK caption; DoOk closes
 * with true and DoCancel with false. The Name and Uri setters skip unchanged values and otherwise
 * raise notifications for themselves and for the computed CanDoOk.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeBindingsEditor;

using Model;
using AppBaseNs.ShellServices;

using AppBaseNs.Interfaces;
using System.ComponentModel.Composition;
using Interfaces;
using SchemeModel;

/// <summary>
/// NonShared gives each MEF import a separate instance, so two dialogs never share field values.
/// </summary>
[PartCreationPolicy(CreationPolicy.NonShared)]
[Export(typeof(ISchemeVideoBindingEditor))]
public sealed class SchemeVideoBindingEditorViewModel : Document, ISchemeVideoBindingEditor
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

    private string _uri;

    public string Uri
    {
        get => _uri;
        set
        {
            // string.Equals compares ordinally and treats two nulls as equal, so re-setting
            // identical text raises nothing.
            if (string.Equals(_uri, value))
                return;
            _uri = value;
            NotifyOfPropertyChange(nameof(CanDoOk));
            NotifyOfPropertyChange(nameof(Uri));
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

    public string OkButtonContent => Mode == SchemeSpecialBindingEditorMode.New ? "Добавить привязку" : "Изменить данные привязки";

    /// <summary>
    /// Example: Name "Cam" with Uri null gives false, while any non-empty text in both gives true.
    /// </summary>
    public bool CanDoOk => !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Uri);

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
