/*
 * Shared enums for company, release stage ordered Dev through Release, and after-login restore
 * policy.
 */
using System.ComponentModel.DataAnnotations;

namespace Belbeno.Oik.Web.ClientX.Models;

public enum AppCompany
{
    DorteLio = 0,
    GaltaTra = 1,
}

public enum AppStage
{
    Dev = 0,
    Alpha = 1,
    Beta = 2,
    Release = 3,
}

/// <summary>
/// Each choice carries its user-facing label in a Display attribute.
/// </summary>
public enum AfterLoginPolicy
{
    [Display(Name = "Восстанавливать вкладки и окна")]
    RestoreAll = 0,
    [Display(Name = "Восстанавливать только окна")]
    RestoreOnlyWindows = 1,
    [Display(Name = "Использовать профиль по умолчанию")]
    UseDefaultProfile = 2,
}
