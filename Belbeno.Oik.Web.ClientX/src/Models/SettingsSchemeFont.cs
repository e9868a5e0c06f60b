/*
 * Lists scheme font choices with their Display labels; ModusDefault is 0, the value an unset field
 * of this enum holds.
 */
using System.ComponentModel.DataAnnotations;

namespace Belbeno.Oik.Web.ClientX.Models;

public enum SettingsSchemeFont
{
    [Display(Name = "Шрифты Модус по умолчанию")]
    ModusDefault = 0,

    [Display(Name = "Arial")]
    Arial = 1,

    [Display(Name = "Roboto")]
    Roboto = 2,

    [Display(Name = "Arial Narrow")]
    ArialNarrow = 3
}
