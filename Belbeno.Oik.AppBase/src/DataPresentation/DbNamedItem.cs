/*
 * Named database item as an editable model whose Name and OrderIx sit in a private struct.
 * SaveToBackup copies that struct, and RestoreFromBackup puts it back before calling Refresh. Id,
 * ContentType, OwnerId, IsLocked, XmlContent and Json1 are plain properties outside that backup.
 * WriteEditableData copies Name and OrderIx from another item through the setters.
 */
using System.ComponentModel.DataAnnotations;
using AppBaseNs.DataServices;
using AppBaseNs;

namespace AppBaseNs.DataPresentation;

public class DbNamedItem : EditableModel
{
    #region Шаблонный функционал объекта

    public int ContentType { get; set; }

    [Display(Name = "ИД")]
    public System.Guid Id { get; set; }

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

    #endregion


    #region Сериализованные параметры

    public string? XmlContent { get; set; }

    public string? Json1 { get; set; }


    /// <summary>
    /// A new item's struct starts with a null Name, so for it this returns an empty string.
    /// </summary>
    public override string ToString() => Name ?? "";
   
    #endregion


    #region Методы

    public override void SaveToBackup()
    {
        _backupData = _data;
    }

    public override void RestoreFromBackup()
    {
        _data = _backupData;

        Refresh();
    }

    public void WriteEditableData(DbNamedItem sample)
    {
        Name = sample.Name;
        OrderIx = sample.OrderIx;
    }
    
    #endregion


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
