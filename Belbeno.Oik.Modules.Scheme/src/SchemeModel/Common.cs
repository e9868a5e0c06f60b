/*
 * Holds shared types for the scheme model: an exception type with the usual message and
 * inner-exception constructors, a filter that checks a binding type against a selected bindings
 * mode, and a customization record with a mapper that builds it from a DTO. The filter and the
 * mapper are pure static extensions and share no state. The mapper can return null, so every
 * caller must handle a missing result.
 */
using System;
using System.Linq;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Utils;
using SkiaSharp;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.SchemeModel;

[Serializable]
public class SchemeParserException : Exception
{
    public SchemeParserException()
    {
    }

    public SchemeParserException(string message) : base(message)
    {
    }

    public SchemeParserException(string message, Exception inner) : base(message, inner)
    {
    }
}

public static class TobBindingTypeExtensions
{
    /// <summary>
    /// Under All, every binding type fits. Under any other mode, each listed type fits exactly one
    /// mode, and unlisted types fit none. For example, RelayTripStatus returns true for
    /// RelayProtection and false for Measurement. A new TobBindingType value needs a case here, or
    /// it appears only under All.
    /// </summary>
    public static bool FitsTo(this TobBindingType type, SchemeBindingsMode mode)
    {
        if (mode == SchemeBindingsMode.All)
            return true;
        switch (type)
        {
            case TobBindingType.Measurement: return mode == SchemeBindingsMode.Measurement; 
            case TobBindingType.DamageLocation: return mode == SchemeBindingsMode.DamageLocation; 
            case TobBindingType.HighVoltageRelay:
            case TobBindingType.LowVoltageRelay:
            case TobBindingType.EquipmentState:
                return mode == SchemeBindingsMode.TechParam; 
            case TobBindingType.AutoResublyStatus:
            case TobBindingType.RelayTripStatus:
                return mode == SchemeBindingsMode.RelayProtection; 
            case TobBindingType.AutomaticsRegime:
                return mode == SchemeBindingsMode.Regime; 
            default: return false;
        }
    }
} 

public class SchemeCustomization
{
    public byte Order { get; set; }
    public string DispatchLeader { get; set; } = string.Empty;
    public string DispatchArea { get; set; } = string.Empty;
    public string DispatchController { get; set; } = string.Empty;
    public SKColor Color { get; set; }
    public bool IsSpecific { get; set; }
    public bool IsForNotVoltaged { get; set; }
    public bool IsForGrounded { get; set; }
    public string VoltageLevel { get; set; } = string.Empty;
} 

internal static class SchemeCustomizationMapperExtensions
{
    /// <summary>
    /// The customization id chooses the branch. The three dispatch ids need a non-empty Value, are
    /// marked IsSpecific, and get Order 5, 4 or 3 for leader, area and controller. Every other id
    /// needs a non-empty VoltageLevel and gets Order 1. When the needed field is empty, the method
    /// returns null instead of a partly filled entity.
    /// </summary>
    public static SchemeCustomization MapToEntity(this SchemeCustomizationDto dto)
    {
        var entity = new SchemeCustomization();
        if (dto.CustomizationId == SchemeCustomizationId.DispatchLeader)
        {
            if (string.IsNullOrEmpty(dto.Value))
                return null;
            entity.Order = 5;
            entity.IsSpecific = true;
            entity.DispatchLeader = dto.Value;
        }
        else if (dto.CustomizationId == SchemeCustomizationId.DispatchArea)
        {
            if (string.IsNullOrEmpty(dto.Value))
                return null;
            entity.Order = 4;
            entity.IsSpecific = true;
            entity.DispatchArea = dto.Value;
        }
        else if (dto.CustomizationId == SchemeCustomizationId.DispatchController)
        {
            if (string.IsNullOrEmpty(dto.Value))
                return null;
            entity.Order = 3;
            entity.IsSpecific = true;
            entity.DispatchController = dto.Value;
        }
        else
        {
            // For non-dispatch ids, the voltage level is the only key, so an empty one leaves
            // nothing to match.
            if (string.IsNullOrEmpty(dto.VoltageLevel))
                return null;
            entity.Order = 1;
        }
        
        // The voltage text is compared case-insensitively with two fixed words, which set
        // IsForNotVoltaged or IsForGrounded instead of storing a level. Any other text, including
        // text from the dispatch branches, is stored as is, and null becomes empty.
        if (dto.VoltageLevel.EqualsIgnoreCase("обесточено"))
            entity.IsForNotVoltaged = true;
        else if (dto.VoltageLevel.EqualsIgnoreCase("заземлено"))
            entity.IsForGrounded = true;
        else
            entity.VoltageLevel = dto.VoltageLevel ?? string.Empty;
        entity.Color = Util.GetSkColor(dto.Color);
        return entity;
    }
}
