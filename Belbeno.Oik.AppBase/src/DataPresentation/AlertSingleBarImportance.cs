/*
 * Importance levels for a single alert bar; explicit values 0 to 3 let integer casts map directly
 * to each level.
 */
using System.ComponentModel.DataAnnotations;

namespace AppBaseNs.DataPresentation;

public enum AlertSingleBarImportance
{
    [Display(Name = "Оперативного состояния")]
    Imp0 = 0,

    [Display(Name = "Предупредительные 2")]
    Imp1 = 1,

    [Display(Name = "Предупредительные 1")]
    Imp2 = 2,

    [Display(Name = "Аварийные")]
    Imp3 = 3,
}
