/*
 * Editable form of a tag list, whose editor is located through ITagListEditor. Name and IsPublic
 * share one struct, so SaveToBackup and RestoreFromBackup copy both at once by value. Id, OwnerId
 * and IsMy sit outside that struct, so a restore leaves them unchanged.
 */
using System;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;

namespace Belbeno.Oik.Modules.TmBrowser.DataPresentation;

public class EditableTagList : EditableModel
{
    public override string EntityName => "Свойства списка";
    protected override Type LocateEditorInterfaceType() => typeof(ITagListEditor);

    private struct EditableData
    {
        internal string Name;
        internal bool IsPublic;
    }

    private EditableData _data;
    private EditableData _backupData;

    private bool _isMy;

    public bool IsMy
    {
        get => _isMy;
        set
        {
            if (_isMy == value)
            {
                return;
            }
            _isMy = value;
            OnPropertyChanged();
        }
    }

    private Guid _id;

    [System.ComponentModel.DataAnnotations.Display(Name = "ИД")]
    public Guid Id
    {
        get => _id;
        set
        {
            if (_id == value)
            {
                return;
            }

            _id = value;
            OnPropertyChanged();
        }
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Наименование")]
    public string Name
    {
        get => _data.Name;
        set
        {
            // The ordinal check comes first, so SetPropertyValue and the notification run only
            // when the text really changes.
            if (string.Equals(Name, value, StringComparison.Ordinal)) return;
            SetPropertyValue(ref _data.Name, value);
            OnPropertyChanged();
        }
    }

    private int _ownerId;

    [System.ComponentModel.DataAnnotations.Display(Name = "Владелец")]
    public int OwnerId
    {
        get => _ownerId;
        set
        {
            if (_ownerId == value)
            {
                return;
            }

            _ownerId = value;
            OnPropertyChanged();
        }
    }

    [System.ComponentModel.DataAnnotations.Display(Name = "Общий доступ")]
    public bool IsPublic
    {
        get => _data.IsPublic;
        set
        {
            // Refresh runs only on a real change, but the OnPropertyChanged below runs on every
            // set, even when the value is the same.
            if (value != _data.IsPublic)
            {
                _data.IsPublic = value;
                Refresh();
            }
            OnPropertyChanged();
        }
    }

    public override void SaveToBackup()
    {
        // Struct assignment copies the values, so later edits to _data leave the backup as it was.
        _backupData = _data;
    }

    public override void RestoreFromBackup()
    {
        _data = _backupData;
        // The fields were replaced directly, bypassing the setters that raise notifications, so
        // Refresh follows.
        Refresh();
    }
}
