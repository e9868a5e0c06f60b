using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;
using Belbeno.Oik.Webadmin.Resources.Localization;

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// Класс представления настроек сложности паролей
/// </summary>
public class PasswordPolicyAndSessionControllPresentation: IPropertyGridModel
{
    /// <summary>
    /// Разрешить только администраторам менять пароли других учетных записей
    /// </summary>
    [LocalizedName]
    public bool OnlyAdminPasswordChange { get; set; }

    /// <summary>
    /// Время жизни пароля (в днях). 0 - бесконечно.
    /// </summary>
    [LocalizedName]
    public int PasswordExpirationDays { get; set; }

    /// <summary>
    /// Обязательное использование сложных паролей
    /// </summary>
    [LocalizedName]
    public bool EnforceStrongPassword { get; set; }

    /// <summary>
    /// Минимальная длина сложного пароля
    /// </summary>
    [LocalizedName]
    [IgnoreIf(nameof(EnforceStrongPassword), false)]
    public int StrongPasswordMinLength { get; set; }

    /// <summary>
    /// Сложный пароль должен содержать символы верхнего регистра
    /// </summary>
    [LocalizedName]
    [IgnoreIf(nameof(EnforceStrongPassword), false)]
    public bool StrongPasswordRequireUppercase { get; set; }

    /// <summary>
    /// Сложный пароль должен содержать цифры
    /// </summary>
    [LocalizedName]
    [IgnoreIf(nameof(EnforceStrongPassword), false)]
    public bool StrongPasswordRequireDigits { get; set; }

    /// <summary>
    /// Сложный пароль должен содержать специальные символы
    /// </summary>
    [LocalizedName]
    [IgnoreIf(nameof(EnforceStrongPassword), false)]
    public bool StrongPasswordRequireSpecialChars { get; set; }

    /// <summary>
    /// Сложный пароль должен содержать только уникальные символы
    /// </summary>
    [LocalizedName]
    [IgnoreIf(nameof(EnforceStrongPassword), false)]
    public bool StrongPasswordRequireUniqueChars { get; set; }

    /// <summary>
    /// Сложный пароль не должен содержать последовательных символов
    /// </summary>
    [LocalizedName]
    [IgnoreIf(nameof(EnforceStrongPassword), false)]
    public bool StrongPasswordRequireNoSequential { get; set; }

    /// <summary>
    /// Сложный пароль должен проходить по словарю
    /// </summary>
    [LocalizedName]
    [IgnoreIf(nameof(EnforceStrongPassword), false)]
    public bool StrongPasswordCheckDictionary { get; set; }

    /// <summary>
    /// Сложный пароль должен быть уникальным
    /// </summary>
    [LocalizedName]
    [IgnoreIf(nameof(EnforceStrongPassword), false)]
    public bool StrongPasswordRequireUnique { get; set; }

    /// <summary>
    /// Session control mode, offered as a selector with three options (None, All, NonAdmin), each
    /// labelled by a localized string. A new instance starts at None, so strict session control is
    /// off until the value is changed.
    /// </summary>
    [LocalizedName]
    public SelectorProperty<StrictSessionControlStates> SessionControl { get; set; } = new SelectorProperty<StrictSessionControlStates>
    {
        Value = StrictSessionControlStates.None, 
        Options =
        [
            new TextValueItem<StrictSessionControlStates> { Value = StrictSessionControlStates.None, Text = L.StrictSessionControlStates__None },
            new TextValueItem<StrictSessionControlStates> { Value = StrictSessionControlStates.All, Text = L.StrictSessionControlStates__All },
            new TextValueItem<StrictSessionControlStates> { Value = StrictSessionControlStates.NonAdmin, Text = L.StrictSessionControlStates__NonAdmin }
        ]
    };

    /// <summary>
    /// Builds the stored policy from the edited values with no validation. Values pass through
    /// unchanged, so a negative expiration or a zero minimum length reaches the policy as entered.
    /// An expiration of 0 stays 0, which the field comment defines as a password that never
    /// expires.
    /// </summary>
    public PasswordPolicy ToPasswordPolicyModel()
    {
        // The strong-password fields are copied even when EnforceStrongPassword is false. IgnoreIf
        // only hides them in the grid, so their last values are kept in the policy. Some target
        // names differ in meaning from the source names: RequireUniqueChars maps to
        // PasswordCharsNoRepeat, and RequireUnique maps to CheckOldPasswords.
        return new PasswordPolicy
        {
            AdminPasswordChange = OnlyAdminPasswordChange,
            PasswordTtlDays = PasswordExpirationDays,
            EnforcePasswordCheck = EnforceStrongPassword,
            MinPasswordLength = StrongPasswordMinLength,
            PasswordCharsUpper = StrongPasswordRequireUppercase,
            PasswordCharsDigits = StrongPasswordRequireDigits,
            PasswordCharsSpecial = StrongPasswordRequireSpecialChars,
            PasswordCharsNoRepeat = StrongPasswordRequireUniqueChars,
            PasswordCharsNoSequential = StrongPasswordRequireNoSequential,
            PasswordCharsCheckDictionary = StrongPasswordCheckDictionary,
            CheckOldPasswords = StrongPasswordRequireUnique
        };
    }
}
