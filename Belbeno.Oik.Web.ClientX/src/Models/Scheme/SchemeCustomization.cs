/*
 * Builds a scheme customization from a settings DTO, picking the kind of record from
 * CustomizationId. Ids 1, 2 and 3 need a non-empty Value, store it in one of the dispatch fields
 * and mark the result specific. Any other id needs a non-empty VoltageLevel. Every record that
 * passes then gets its voltage flags and color.
 */
using Belbeno.Oik.Web.ClientX.Util;
using Belbeno.Oik.Web.Shared.EndpointModels.Settings;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

/// <summary>
/// Settings used for customization schemes themselves, their visual objects and default text data. 
/// </summary>
public class SchemeCustomization
{
    public bool IsValid { get; private set; }

    public byte Order { get; private set; }

    public SKColor Color { get; private set; }

    /// <summary>
    /// Scheme is specific, i. e. it shows more strict data without any generalization
    /// </summary>
    public bool IsSpecific { get; private set; } = false;

    public bool IsForNotVoltaged { get; private set; }
    public bool IsForGrounded { get; private set; }

    public string DispatchLeader { get; private set; } = string.Empty;

    public string DispatchArea { get; private set; } = string.Empty;

    public string DispatchController { get; private set; } = string.Empty;

    public string VoltageLevel { get; private set; } = string.Empty;

    public SchemeCustomization()
    {
    }

    public static SchemeCustomization CreateFromDto(SchemeCustomizationsResponse.Dto dto)
    {
        // Returned as-is on early exits, so an invalid result keeps default values for everything.
        SchemeCustomization result = new();

        if(dto.CustomizationId == 1) // Dispatch leader
        {
            if(string.IsNullOrEmpty(dto.Value))
            {
                result.IsValid = false;
                return result;
            }


            // Order goes 5, 4, 3 for ids 1 to 3, and 1 for all other ids.
            result.Order = 5;
            result.IsSpecific = true;
            result.DispatchLeader = dto.Value;
        }
        else if(dto.CustomizationId == 2) // Ispolnitel work
        {
            if(string.IsNullOrEmpty(dto.Value))
            {
                result.IsValid = false;
                return result;
            }

            result.Order = 4;
            result.IsSpecific = true;
            result.DispatchArea = dto.Value;
        }
        else if(dto.CustomizationId == 3) // Peredavatel work
        {
            if(string.IsNullOrEmpty(dto.Value))
            {
                result.IsValid = false;
                return result;
            }

            result.Order = 3;
            result.IsSpecific = true;
            result.DispatchController = dto.Value;
        }
        else
        {
            // Value is ignored for these ids; only VoltageLevel decides validity.
            if(string.IsNullOrEmpty(dto.VoltageLevel))
            {
                result.IsValid = false;
                return result;
            }

            result.Order = 1;
        }

        // For ids 1 to 3, VoltageLevel may be null, which leaves the VoltageLevel property empty.
        // Example: id 2, Value "X", VoltageLevel "заземлено" gives Order 4, DispatchArea "X",
        // IsForGrounded true and an empty VoltageLevel.
        if(dto.VoltageLevel?.EqualsIgnoreCase("обесточено") == true)
        {
            result.IsForNotVoltaged = true;
        }
        else if(dto.VoltageLevel?.EqualsIgnoreCase("заземлено") == true)
        {
            result.IsForGrounded = true;
        }
        else
        {
            // A matched state word sets only its flag, so VoltageLevel stays empty in those two
            // branches.
            result.VoltageLevel = dto.VoltageLevel ?? string.Empty;
        }

        result.Color = Util.GetSkColor(dto.Color);

        result.IsValid = true;
        return result;
    }
}
