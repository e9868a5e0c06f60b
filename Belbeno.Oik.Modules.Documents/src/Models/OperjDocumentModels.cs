/*
 * Holds the document entity, its mapping to and from DocumentDto, and the value-equal DocumentTag.
 * Ownership is derived from which of UserId and GroupId is set: a user id wins, then a group id,
 * else the document is collective. SetOwnership writes the pair so that at most one of them is
 * set. Mapping from a DTO wraps each tag name as a custom tag and sets editing permission from the
 * document type's helper. Mapping back keeps only tag names, so tag type, popularity and
 * visibility are lost.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Documents.Models;

public class DocumentEntity
{
    public Guid Id { get; set; }
    public DocumentType DocType { get; set; }
    public string Name { get; set; }
    public int? UserId { get; set; }
    public int? GroupId { get; set; }
    
    public List<DocumentTag> Tags { get; set; } = [];
    public bool IsEditingAllowed { get; set; }

    /// <summary>
    /// Both flags recompute ownership on each read, so they follow later changes to UserId or
    /// GroupId.
    /// </summary>
    public bool IsPersonal => GetOwnership() == DocumentOwnership.Personal;
    public bool IsGroup => GetOwnership() == DocumentOwnership.Group;
    public string PersonalToolTip => $"Личный документ пользователя №{UserId}";
    public string GroupToolTip => $"Документ группы №{GroupId}";

    public DocumentOwnership GetOwnership() => GetOwnership(UserId, GroupId);

    /// <summary>
    /// Each case uses only its own id argument, and any other ownership value, Collective included,
    /// clears both ids; for example SetOwnership(Group, 5, 7) leaves UserId null and GroupId 7.
    /// </summary>
    public void SetOwnership(DocumentOwnership ownership, int userId, int groupId)
    {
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
    /// UserId is checked first, so a record with both ids set, such as userId 3 and groupId 9,
    /// counts as Personal.
    /// </summary>
    public static DocumentOwnership GetOwnership(int? userId, int? groupId)
    {
        if (userId.HasValue) return DocumentOwnership.Personal;
        if (groupId.HasValue) return DocumentOwnership.Group;
        return DocumentOwnership.Collective;
    }
}

internal static class DocumentEntityMapperExtensions
{
    public static DocumentEntity MapToEntity(this DocumentDto dto)
    {
        // A null tag array from the DTO becomes an empty list, and every name becomes a custom tag
        // because the DTO carries no tag type.
        var entity = new DocumentEntity
        {
            Id = dto.Id,
            DocType = dto.DocType,
            Name = dto.Name,
            UserId = dto.UserId,
            GroupId = dto.GroupId,
            Tags = dto.Tags?.Select(DocumentTag.CreateCustom).ToList() ?? [],
        };
        // Editing is allowed only when the helper for this document type reports no editor of its
        // own.
        var documentHelper = DocumentHelper.Create(dto.DocType);
        entity.IsEditingAllowed = !documentHelper.HasOwnUniqueEditor;
        return entity;
    }

    /// <summary>
    /// Only tag names travel to the DTO, and duplicate tags in the list are kept as they are.
    /// </summary>
    public static DocumentDto MapToDto(this DocumentEntity entity)
    {
        return new DocumentDto
        {
            Id = entity.Id,
            DocType = entity.DocType,
            Name = entity.Name,
            UserId = entity.UserId,
            GroupId = entity.GroupId,
            Tags = entity.Tags.Select(tag => tag.Name).ToArray(),
        };
    }
}

public class DocumentTag
{
    public string Name { get; }
    public DocumentTagType Type { get; }
    public int Popularity { get; private set; }
    public bool IsVisible { get; set; }
    
    public bool IsCustom => Type is DocumentTagType.Custom;
    public bool IsAuto => Type is DocumentTagType.Auto;

    /// <summary>
    /// New tags start visible with popularity 1, and the private constructor leaves CreateCustom
    /// and CreateAuto as the only ways to choose a type.
    /// </summary>
    private DocumentTag(string name, DocumentTagType type)
    {
        Name = name;
        Type = type;
        Popularity = 1;
        IsVisible = true;
    }

    public static DocumentTag CreateCustom(string name) => new(name, DocumentTagType.Custom);
    public static DocumentTag CreateAuto(string name) => new(name, DocumentTagType.Auto);

    public void IncreasePopularity() => Popularity++;

    /// <summary>
    /// This method never takes popularity below 1; from 1 it goes to 0 and is reset to 1.
    /// </summary>
    public void DecreasePopularity()
    {
        Popularity--;
        if (Popularity < 1) Popularity = 1;
    }

    // Реализуем равенство системно по значению
    public override bool Equals(object? obj) => Equals(obj as DocumentTag);

    /// <summary>
    /// A custom tag and an auto tag are never equal, even with the same name, because the types
    /// must match before the names are compared.
    /// </summary>
    public bool Equals(DocumentTag? comparison)
    {
        if (comparison is null) return false;
        if (ReferenceEquals(this, comparison)) return true;
        
        return Type == comparison.Type && Name.EqualsIgnoreCase(comparison.Name);
    }

    /// <summary>
    /// The name is hashed case-insensitively and a null name is hashed as empty, so tags whose
    /// names differ only in letter case get the same hash.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(Type, StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? string.Empty));
}
