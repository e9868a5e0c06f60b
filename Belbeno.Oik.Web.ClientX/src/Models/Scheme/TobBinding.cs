using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels.Documents;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

/// <summary>
/// A binding of a scheme's object (TOB): a TM tag, a document, a process, a link or another object,
/// by its binding type.
/// </summary>
public class TobBinding
{
    public TobBindingType BindingType { get; init; }
    public Tob Tob { get; init; } = null!;
    /// <summary>The bound tag, for the tag bindings.</summary>
    public TmTag? TmTag { get; set; }
    public string? Name { get; init; }
    public string? Value { get; init; }
    /// <summary>The bound object, for a ParentTob binding.</summary>
    public Tob? ParentTob { get; init; }

    public bool IsOperLock => BindingType == TobBindingType.TmOperLock;
    public bool IsGroundOperLock => BindingType == TobBindingType.TmGroundOperLock;
    public bool IsEmergencyDelock => BindingType == TobBindingType.TmEmergencyDelock;

    public static TobBinding CreateFromDto(SchemeBindingsResponse.Dto dto)
    {
        var tob = new Tob((ushort)dto.TobScheme, (ushort)dto.TobType, dto.TobObject);
        TmTag? tmTag = null;
        if (dto.Tma is { } tma && dto.TmaType is { } tmaType)
        {
            tmTag = TmTag.Create(TmAddr.CreateFromTma((TmType)tmaType, tma));
        }
        Tob? parent = null;
        if (dto.ParentScheme is { } ps && dto.ParentType is { } pt && dto.ParentObject is { } po)
        {
            parent = new Tob((ushort)ps, (ushort)pt, po);
        }
        return new TobBinding
        {
            BindingType = (TobBindingType)dto.BindingType,
            Tob = tob,
            TmTag = tmTag,
            Name = dto.Name,
            Value = dto.Value,
            ParentTob = parent,
        };
    }
}
