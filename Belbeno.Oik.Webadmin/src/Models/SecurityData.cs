using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// Access to some security object for some user. For logger access mask is {FULL, NONE}; for all other is {R, W, E, NONE}.
/// </summary>
public class SecurityData
{
    /// <summary>
    /// Gets the TM object name. For example, "Pipe1".
    /// </summary>
    public string PipeName { get; set; }

    /// <summary>
    /// Gets the Tm object comment. For example, "first widget".
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Gets the Tm object application name. For example file path in quotes, that can hold this pipe.
    /// </summary>
    public string ProgName { get; set; } = string.Empty;

    /// <summary>
    /// The descriptor's prefix is added before the pipe name; with no descriptor, only the pipe
    /// name remains.
    /// </summary>
    public string? OName => AccessDescriptor?.NamePrefix + PipeName;

    /// <summary>
    /// Gets the object access mask. Is set on the server side, when user data request,
    /// according to user own access masks sets.
    /// </summary>
    public uint? EffectiveMask { get; set; }


    /// <summary>
    /// Gets the descriptor consisted of masks with security objects.
    /// </summary>
    public AccessMasksDescriptor AccessDescriptor { get; set; }

    /// <summary>
    /// Clones this instance. Unsafe clone, because will be lost the <see cref="AccessDescriptor"/> values, containing right Text, Label<br/>
    /// that are not Serializable back to Tm.
    /// </summary>
    /// <returns>The instance of <see cref="SecurityData"/> without <see cref="AccessDescriptor"/></returns>
    public virtual SecurityData Clone()
    {
        // The descriptor reference is copied as is and shared with the original, not duplicated.
        return new SecurityData
        {
            Text = Text,
            ProgName = ProgName,
            PipeName = PipeName,
            EffectiveMask = EffectiveMask,
            AccessDescriptor = AccessDescriptor,
        };
    }
}
