/*
 * Defines the chart widget's settings modes: four primary values carry Display names for
 * presentation, and extra alias names map onto the same numeric values.
 */
using System.ComponentModel.DataAnnotations;

namespace AppBaseNs.DataPresentation;

/// <summary>
/// Numbering starts at 1, so a default zero value matches no named mode.
/// </summary>
public enum ChartWidgetSettingsMode
{
    [Display(Name = "Срезы")]
    Retro = 1,

    [Display(Name = "Импульс-архив мгновенные")]
    ImpulseArchiveInstant = 2,

    [Display(Name = "Импульс-архив средние")]
    ImpulseArchiveAverage = 3,

    [Display(Name = "Микросерии")]
    MicroSeries = 4,

    /// <summary>
    /// These aliases share values 2 and 3 with the primary modes and are marked non-browsable, so
    /// the value of Impulse, ImpulseArchiveInstant and Archive is identical, and ToString on 2 may
    /// return any of those names.
    /// </summary>
    [System.ComponentModel.Browsable(false)] Impulse = ImpulseArchiveInstant,
    [System.ComponentModel.Browsable(false)] ImpulseAverage = ImpulseArchiveAverage,
    [System.ComponentModel.Browsable(false)] ImpulseAvg = ImpulseArchiveAverage,
    [System.ComponentModel.Browsable(false)] Archive = ImpulseArchiveInstant,
    [System.ComponentModel.Browsable(false)] ArchiveAvg = ImpulseArchiveAverage,
}
