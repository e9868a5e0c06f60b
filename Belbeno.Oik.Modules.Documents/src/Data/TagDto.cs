using System;

namespace Belbeno.Oik.Modules.Documents.Data;

/// <summary>
/// Dapper maps columns id, name and istop to these properties by name, ignoring case.
/// </summary>
public class TagDto
{
    /// <summary>
    /// Идентификатор тэга
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Имя тэга
    /// </summary>
    public string Name { get; set; } = default!;

    /// <summary>
    /// Закреплен
    /// </summary>
    public bool IsTop { get; set; }
}
