/*
 * Selects how a single alert bar is captioned: no caption, importance aliases, or custom text.
 */
using System.ComponentModel.DataAnnotations;

namespace AppBaseNs.DataPresentation;

public enum AlertSingleBarCaptionMode
{
    [Display(Name = "Отсутствует")]
    None,

    [Display(Name = "ОС / ПС1 / ПС2 / АС")]
    ImportanceAlias,

    [Display(Name = "Произвольная подпись")]
    Custom,
}
