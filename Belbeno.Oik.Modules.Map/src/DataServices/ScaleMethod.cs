/*
 * Lists how a map element responds to zoom: it is not scaled, its image is transformed, or its
 * font size is recomputed.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Belbeno.Oik.Modules.Map.DataServices;

public enum ScaleMethod
{
    /// <summary>
    /// Display.Order sets the listing order 1 to 3, and only None gives a short name.
    /// </summary>
    [Display(ShortName = "-", Order = 1)]
    [Description("Элемент не масштабируется")]
    None = 0,

    // Трансформация (умножение на коэффициенты масштабирования) 
    [Display(Order = 2)]
    [Description("Трансформация изображения")]
    ElementTransform = 1,

    [Display(Order = 3)]
    [Description("Пересчет размера шрифта")]
    FontSize = 2
}
