using System;
using System.Collections.Generic;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Documents.Data;

/// <summary>
/// Документ
/// </summary>
internal class Doc(Guid id, string name) : ObjectBase(id, name)
{
    private DocumentType _docType;
    private int? _userId;
    private int? _groupId;
    private List<CustomTag>? _tags;

    /// <summary>
    /// Тип документа, идентификатор (oik_doc.doc_type)
    /// </summary>
    public DocumentType DocType
    {
        get => _docType;
        set
        {
            if (_docType == value) return;
            _docType = value;
            OnPropertyChanged(nameof(DocType));
        }
    }

    /// <summary>
    /// Идентификатор пользователя (oik_doc.user_id)
    /// </summary>
    public int? UserId
    {
        get => _userId;
        set
        {
            if (_userId == value)
                return;
            _userId = value;
            // Ownership, IsPersonal and IsGroup are derived from UserId and GroupId, so each of
            // these setters notifies all three.
            OnPropertyChanged(nameof(Ownership));
            OnPropertyChanged(nameof(IsPersonal));
            OnPropertyChanged(nameof(IsGroup));
            OnPropertyChanged(nameof(UserId));
        }
    }

    /// <summary>
    /// Идентификатор группы (oik_doc.group_id)
    /// </summary>
    public int? GroupId
    {
        get => _groupId;
        set
        {
            if (_groupId == value)
                return;
            _groupId = value;
            OnPropertyChanged(nameof(Ownership));
            OnPropertyChanged(nameof(IsPersonal));
            OnPropertyChanged(nameof(IsGroup));
            OnPropertyChanged(nameof(GroupId));
        }
    }

    /// <summary>
    /// Тэги
    /// </summary>
    public List<CustomTag>? Tags
    {
        get => _tags;
        private set
        {
            // List equality is by reference. Only assigning a new list notifies; adding to or
            // removing from the existing list raises nothing, including for CountOfTags.
            if (Equals(_tags, value))
                return;
            _tags = value;
            OnPropertyChanged(nameof(CountOfTags));
            OnPropertyChanged(nameof(Tags));
        }
    }

    /// <summary>
    /// Количество тэгов
    /// </summary>
    public int CountOfTags => _tags?.Count ?? 0;

    /// <summary>
    /// Создать список пользовательских тэгов при необходимости
    /// </summary>
    /// <returns>Список пользовательских тэгов</returns>
    public List<CustomTag> EnsureTags()
    {
        // The list is created once; later calls return the same instance.
        return Tags ?? (Tags = []);
    }

    public Doc(DocumentDto dto)
        : this(dto.Id, dto.Name)
    {
        // Name was already set by the base constructor. Setting the same value again raises no
        // notification.
        ApplyData(dto);
    }

    /// <summary>
    /// Установить значения из DTO
    /// </summary>
    public void ApplyData(DocumentDto dto)
    {
        Name = dto.Name;
        DocType = dto.DocType;
        UserId = dto.UserId;
        GroupId = dto.GroupId;
    }

    /// <summary>
    /// Добавить тэг
    /// </summary>
    public void AddTag(CustomTag tag)
    {
        // Unlike EnsureTags().Add, this skips null and any tag already present, matched by Id.
        if (tag == null) return;
        var tagList = EnsureTags();
        if (tagList.Contains(tag))
            return;
        tagList.Add(tag);
    }

    /// <summary>
    /// Документ является личным?
    /// </summary>
    public bool IsPersonal => Ownership == DocumentOwnership.Personal;

    /// <summary>
    /// Документ является групповым?
    /// </summary>
    public bool IsGroup => Ownership == DocumentOwnership.Group;

    /// <summary>
    /// Вид принадлежности
    /// </summary>
    public DocumentOwnership Ownership => ToOwnership(UserId, GroupId);

    /// <summary>
    /// Установить принадлежность
    /// </summary>
    public void SetOwnership(DocumentOwnership ownership, int userId, int groupId)
    {
        // Leaves at most one of UserId and GroupId set. Any other ownership value clears both,
        // which ToOwnership reads as Collective.
        switch (ownership)
        {
            case DocumentOwnership.Group:
                UserId = null;
                GroupId = groupId;
                break;
            case DocumentOwnership.Personal:
                UserId = userId;
                GroupId = null;
                break;
            default:
                UserId = null;
                GroupId = null;
                break;
        }
    }

    /// <summary>
    /// Получить вид принадлежности
    /// </summary>
    public static DocumentOwnership ToOwnership(int? userId, int? groupId)
    {
        // UserId takes precedence: userId 5 with groupId 3 gives Personal.
        if (userId.HasValue) return DocumentOwnership.Personal;
        if (groupId.HasValue) return DocumentOwnership.Group;
        return DocumentOwnership.Collective;
    }
}
