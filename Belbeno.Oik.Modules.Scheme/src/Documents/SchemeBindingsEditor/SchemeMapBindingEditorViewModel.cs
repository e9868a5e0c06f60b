/*
 * Backs a dialog with two editable strings, Name and PlacemarkId, and a Mode; DoOk closes it with
 * true and DoCancel with false. Each setter returns early on an unchanged value. Otherwise it
 * stores the value and raises change notifications, including one for CanDoOk or OkButtonContent,
 * since both are computed from these fields.
 */
namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeBindingsEditor;

using Model;
using AppBaseNs.ShellServices;

using AppBaseNs.Interfaces;
using System.ComponentModel.Composition;
using Interfaces;
using SchemeModel;

/// <summary>
/// NonShared gives each MEF import its own instance, so two dialogs never share field values.
/// </summary>
[PartCreationPolicy(CreationPolicy.NonShared)]
[Export(typeof(ISchemeMapBindingEditor))]
public sealed class SchemeMapBindingEditorViewModel : Document, ISchemeMapBindingEditor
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
            // CanDoOk has no field of its own, so the setters of its inputs must announce it.
            NotifyOfPropertyChange(nameof(CanDoOk));
            NotifyOfPropertyChange(nameof(Name));
        }
    }

    private string _placemarkId;

    public string PlacemarkId
    {
        get => _placemarkId;
        set
        {
            if (string.Equals(_placemarkId, value))
                return;
            _placemarkId = value;
            NotifyOfPropertyChange(nameof(CanDoOk));
            NotifyOfPropertyChange(nameof(PlacemarkId));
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
    /// Example: Name "A" with PlacemarkId null or "" gives false, while a single space counts as
    /// non-empty and gives true.
    /// </summary>
    public bool CanDoOk => !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(PlacemarkId);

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
