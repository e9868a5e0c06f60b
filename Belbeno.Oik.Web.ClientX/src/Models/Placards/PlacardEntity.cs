/*
 * Turns one placards-response DTO into a list entry through CreateFromDto, copying its fields one
 * to one; only Type is settable afterwards, and the rest is fixed by init.
 */
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels.Placards;

namespace Belbeno.Oik.Web.ClientX.Models.Placards;

/// <summary>An active placard in the placards list: where it hangs and who put it.</summary>
public class PlacardEntity
{
    public Guid Id { get; init; }
    public int TypeId { get; init; }
    public string TypeName { get; init; } = string.Empty;
    public DateTime CreatedTime { get; init; }
    public string Operator { get; init; } = string.Empty;
    public int? Index { get; init; }
    public string Comment { get; init; } = string.Empty;
    public Guid LocationSchemeId { get; init; }
    public string LocationScheme { get; init; } = string.Empty;
    public int LocationObject { get; init; }
    /// <summary>
    /// null! only quiets the nullable warning; CreateFromDto always sets it, but an entity built by
    /// an object initializer without Tob would leave it null.
    /// </summary>
    public Tob Tob { get; init; } = null!;
    /// <summary>The placard's type, resolved from TypeId by the page (null when unknown).</summary>
    public TmPlacardType? Type { get; set; }

    /// <summary>
    /// LocationObject and Tob both come from dto.TobObject; the Tob gets 0 for its first two
    /// arguments and the location scheme name as its last.
    /// </summary>
    public static PlacardEntity CreateFromDto(PlacardsResponse.Dto dto) => new()
    {
        Id = dto.Id,
        TypeId = dto.TypeId,
        TypeName = dto.TypeName,
        CreatedTime = dto.CreatedTime,
        Operator = dto.Operator,
        Index = dto.Index,
        Comment = dto.Comment,
        LocationSchemeId = dto.LocationSchemeId,
        LocationScheme = dto.LocationScheme,
        LocationObject = dto.TobObject,
        Tob = new Tob(0, 0, dto.TobObject, dto.LocationScheme),
    };
}
