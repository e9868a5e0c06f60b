using System;

namespace Belbeno.Oik.Modules.Documents.Data;

/// <summary>
/// One row of oik_doctag_doc: one tag attached to one document.
/// </summary>
public class TagDocDto
{
    /// <summary>
    /// Идентификатор тэга
    /// </summary>
    public Guid TagId { get; set; }

    /// <summary>
    /// Идентификатор документа
    /// </summary>
    public Guid DocId { get; set; }
}
