using Belbeno.Oik.Web.Shared.EndpointModels.Documents;
using Belbeno.Oik.Web.Shared.EndpointModels.Placards;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>A placard type: its name, what it does and its icon.</summary>
public class TmPlacardType
{
    public int Id { get; init; }
    public string Name { get; init; } = string.Empty;
    public TmPlacardAction Action { get; init; }
    public byte[] Icon { get; init; } = Array.Empty<byte>();
    /// <summary>The icon as SVG markup (the icon bytes hold the SVG text).</summary>
    public string SvgIcon => System.Text.Encoding.UTF8.GetString(Icon);

    public static TmPlacardType CreateFromDto(PlacardTypesResponse.Dto dto) => new()
    {
        Id = dto.Id,
        Name = dto.Name,
        Action = (TmPlacardAction)dto.Action,
        Icon = dto.Icon ?? Array.Empty<byte>(),
    };
}

/// <summary>A placard (or a permitted ground) on a scheme's object.</summary>
public class TmPlacard
{
    public Guid Id { get; init; }
    public int TypeId { get; init; }
    public string TypeName { get; init; } = string.Empty;
    public TmPlacardType? Type { get; set; }
    public DateTime CreatedTime { get; init; }
    public string Operator { get; init; } = string.Empty;
    public int? Index { get; init; }
    public string Comment { get; init; } = string.Empty;
    public int TobObject { get; init; }
    public TmPlacardPosition Position { get; init; }
    public float Scale { get; init; }
    /// <summary>Shift of the placard from its position, moved by the user on the scheme.</summary>
    public int OffsetX { get; set; }
    public int OffsetY { get; set; }
    public bool IsPermittedGround { get; init; }
    public bool IsGround => Type?.Action == TmPlacardAction.Ground;
    public bool IsGap => Type?.Action == TmPlacardAction.Gap;

    public static TmPlacard CreateFromDto(SchemePlacardDto dto) => Create(dto, false);

    public static TmPlacard CreateFromPermittedGroundDto(SchemePlacardDto dto) => Create(dto, true);

    private static TmPlacard Create(SchemePlacardDto dto, bool isPermittedGround) => new()
    {
        Id = dto.Id,
        TypeId = dto.TypeId,
        TypeName = dto.TypeName,
        CreatedTime = dto.CreatedTime,
        Operator = dto.Operator,
        Index = dto.Index,
        Comment = dto.Comment,
        TobObject = dto.TobObject,
        Position = (TmPlacardPosition)dto.Position,
        Scale = dto.Scale,
        IsPermittedGround = isPermittedGround,
    };
}
