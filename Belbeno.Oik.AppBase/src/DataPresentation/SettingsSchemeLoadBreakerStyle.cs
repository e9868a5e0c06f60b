/*
 * Lists the styles a settings scheme can use to draw a load breaker, and gives each a Display
 * caption for the user interface.
 */
using System.ComponentModel.DataAnnotations;

namespace AppBaseNs.DataPresentation;

public enum SettingsSchemeLoadBreakerStyle
{
    [Display(Name = "Аналогично выключателю")] Breaker,

    [Display(Name = "Треугольник")] Triangle,

    [Display(Name = "Ромб+пластины (зеленый - красный)")]
    DiamondWithConnectorsGreenRed,

    [Display(Name = "Поворотный нож и два кружка")]
    KnifeTwoCircles,

    [Display(Name = "Ромб (прозрачный - красный)")]
    DiamondTransparentRed,

    [Display(Name = "СТО Газпром")] Gazprom,
    [Display(Name = "Ромб+пластины (красный - зеленый)")]
    DiamondWithConnectorsRedGreen,

    [Display(Name = "Ромб+пластины+нож (Модус)")]
    DiamondKnifeModusLike,
    /// <summary>
    /// Pinned to 8, the value that would come next after DiamondKnifeModusLike at 7, so members
    /// inserted above cannot shift it.
    /// </summary>
    Raldeza = 8,
    /// <summary>
    /// Aliases with values 2 and 6; Browsable(false) hides them from property grids, but the names
    /// still parse.
    /// </summary>
    [System.ComponentModel.Browsable(false)] GreenOnRed = DiamondWithConnectorsGreenRed,
    [System.ComponentModel.Browsable(false)] RedOnGreen = DiamondWithConnectorsRedGreen,
    /// <summary>
    /// Neither this member nor Raldeza has a Display caption.
    /// </summary>
    CimElements = 9,
}
