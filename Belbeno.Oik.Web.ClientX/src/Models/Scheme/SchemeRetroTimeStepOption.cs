/*
 * Wraps each SchemeRetroTimeStep value with its length in seconds and a localized display name.
 */
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using System.Collections.Generic;
using System.Linq;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme;

public class SchemeRetroTimeStepOption
{
    public SchemeRetroTimeStep Step { get; }
    /// <summary>
    /// Количество секунд в шаге
    /// </summary>
    public int StepInSeconds { get; }
    public string Name { get; }

    public SchemeRetroTimeStepOption(SchemeRetroTimeStep step)
    {
        string stepName = $"{step}";

        Step = step;
        // The enum's numeric value is taken as the number of seconds.
        StepInSeconds = (int)step;
        // Looks up the key "Scheme_RetroTimeStep_" plus the enum name in the current culture, and
        // falls back to the plain enum name if that resource is missing.
        Name = L.ResourceManager.GetString($"Scheme_RetroTimeStep_{stepName}", L.Culture) ?? stepName;
    }

    /// <summary>
    /// Lazily yields one new option per declared enum value, so each enumeration creates fresh
    /// instances.
    /// </summary>
    public static IEnumerable<SchemeRetroTimeStepOption> CreateCollection()
        => from step in System.Enum.GetValues(typeof(SchemeRetroTimeStep)).Cast<SchemeRetroTimeStep>()
           select new SchemeRetroTimeStepOption(step);
}
