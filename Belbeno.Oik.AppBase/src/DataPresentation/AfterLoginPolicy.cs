using System.ComponentModel.DataAnnotations;

namespace AppBaseNs.DataPresentation;

/// <summary>
/// Display names are the user-facing captions for each option; the trailing comments restate them
/// briefly.
/// </summary>
public enum AfterLoginPolicy
{
    [Display(Name = "Восстанавливать вкладки и окна")]
    RestoreAll, // вкладки и окна

    [Display(Name = "Восстанавливать только окна")]
    RestoreOnlyWindows, // только окна

    [Display(Name = "Использовать профиль по умолчанию")]
    UseDefaultProfile, // использовать профиль по умолчанию

    [Display(Name = "Открывать главную схему")]
    MainSet, // открывать схему
}
