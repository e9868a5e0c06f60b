/*
 * Holds the default view position and scale of a scheme and converts them to and from the JSON
 * transfer object.
 */
using AppBaseNs.DataPresentation;

namespace Belbeno.Oik.Modules.Scheme.Model;

public class SchemeExtraInfo
{
    public float DefaultX { get; init; }
    public float DefaultY { get; init; }
    public float DefaultScale { get; init; } = 1.0f;
}

internal static class SchemeExtraInfoMapperExtensions
{
    public static SchemeExtraInfo? ToEntity(this JsonSchemeExtraInfo? dto)
    {
        // A null DTO maps to null, so a scheme may have no extra info.
        if (dto is null)
        {
            return null;
        }

        return new SchemeExtraInfo
        {
            DefaultX = dto.DefaultX,
            DefaultY = dto.DefaultY,
            DefaultScale = dto.DefaultScale
        };
    }

    /// <summary>
    /// This has no null check, so calling it on a null entity throws when its fields are read.
    /// </summary>
    public static JsonSchemeExtraInfo ToDto(this SchemeExtraInfo entity)
    {
        return new JsonSchemeExtraInfo
        {
            DefaultX = entity.DefaultX,
            DefaultY = entity.DefaultY,
            DefaultScale = entity.DefaultScale
        };
    }
}
