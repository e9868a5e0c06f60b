/*
 * Holds a widget bars template as an editable model whose Name and OrderIx live in a private
 * struct. SaveToBackup snapshots that struct by plain assignment, and RestoreFromBackup puts it
 * back and then calls Refresh. Id, OwnerId, IsLocked and XmlContent are plain auto-properties, so
 * a restore never rolls them back. WriteEditableData copies only Name and OrderIx from another
 * template, and it goes through the setters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.Reflection.Emit;
using AppBaseNs.DataServices;
using AppBaseNs;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Tin.Core;


namespace AppBaseNs.DataPresentation;

/// <summary>
/// Шаблон панелей виджетов.
/// </summary>
public class BarsTemplate : EditableModel
{
    public override string EntityName => "Шаблон панелей виджетов";

    [Display(Name = "ИД")]
    public Guid Id { get; set; }

    [Display(Name = "Наименование")]
    public string Name
    {
        get => _data.Name;
        set => SetPropertyValue(ref _data.Name, value);
    }

    [Display(Name = "Владелец")]
    public int OwnerId { get; set; }

    [Display(Name = "Порядок сортировки")]
    public int OrderIx
    {
        get => _data.OrderIx;
        set => SetPropertyValue(ref _data.OrderIx, value);
    }
   
    [Display(Name = "Статус")]
    public bool IsLocked { get; set; }

    public string? XmlContent { get; set; }
   
    public override void SaveToBackup()
    {
        // EditableData is a struct, so this assignment copies both fields by value and later edits
        // to _data leave the snapshot unchanged.
        _backupData = _data;
    }

    public override void RestoreFromBackup()
    {
        _data = _backupData;

        Refresh();
    }

    public void WriteEditableData(BarsTemplate sample)
    {
        Name = sample.Name;
        OrderIx = sample.OrderIx;
    }

    // ---------------------------------------------------
    //
    //    Инкапсуляция изменяемех данных объекта
    //
    // ---------------------------------------------------
    private EditableData _data;
    private EditableData _backupData;
    private struct EditableData
    {
        internal string Name;
        internal int OrderIx;
    }
}
