/*
 * Builds the client's document records from three API shapes: catalogue entries with their tags,
 * and scheme or report references, whose document type is fixed by the factory used.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.ClientX.Models.Documents;

public class DocumentTag
{
    public DocumentTagType Type { get; init; }
    public string Name { get; init; } = string.Empty;
    public bool IsAuto => Type == DocumentTagType.Auto;
    public bool IsCustom => Type == DocumentTagType.Custom;
}

/// <summary>A document of the catalogue (or found by a tag or a report's specialty).</summary>
public class DocumentEntity
{
    public Guid Id { get; init; }
    public DocumentType DocType { get; init; }
    public string Name { get; init; } = string.Empty;
    public List<DocumentTag> Tags { get; init; } = new();

    public static DocumentEntity CreateFromCatalogDto(DocumentCatalogResponse.Dto dto)
    {
        var docType = (DocumentType)dto.DocType;
        // A null tag array gives an empty list, and each name becomes a Custom tag, so catalogue
        // documents never carry Auto tags.
        var tags = (dto.Tags ?? Array.Empty<string>())
            .Select(t => new DocumentTag { Type = DocumentTagType.Custom, Name = t })
            .ToList();
        return new DocumentEntity { Id = dto.Id, DocType = docType, Name = dto.Name, Tags = tags };
    }

    /// <summary>
    /// Found documents carry no tags, because Tags keeps its empty initial list; the same holds for
    /// the report factory below.
    /// </summary>
    public static DocumentEntity CreateFromSchemeFindDto(DocumentRefDto dto) =>
        new() { Id = dto.Id, DocType = DocumentType.Scheme, Name = dto.Name };

    public static DocumentEntity CreateFromReportFindDto(DocumentRefDto dto) =>
        new() { Id = dto.Id, DocType = DocumentType.Report, Name = dto.Name };
}
