/*
 * Holds a document's id, type and optional name in init-only properties, and offers an extension
 * that builds one from a DocumentDto by copying those same three fields.
 */
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenDocument;

public class DocumentItem
{
    public Guid Id { get; init; }

    public DocumentType DocType { get; init; }

    public string? Name { get; init; }
}

internal static class DocumentItemMapperExtensions
{
    /// <summary>
    /// Field-for-field copy from the DTO; Name may stay null.
    /// </summary>
    public static DocumentItem MapToEntity(this DocumentDto dto) =>
        new()
        {
            Id = dto.Id,
            DocType = dto.DocType,
            Name = dto.Name,
        };
}
