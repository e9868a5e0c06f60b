/*
 * Wraps a PasswordPolicy as a property-grid model with localized names, and converts it back. The
 * constructor copies the policy's eleven settings into renamed properties, which carry
 * LocalizedName resource keys and IgnoreIf conditions. ToModel builds a new PasswordPolicy from
 * the edited values. The eight strong-password options are keyed by IgnoreIf to
 * EnforceStrongPassword being false. Both conversions still copy those options whatever that flag
 * holds, so their values survive turning the check off and on again.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;


namespace Belbeno.Oik.Webadmin.Models;

public class PasswordPolicyPresentation : IPropertyGridModel
{
    [LocalizedName(ResourceKey = "PasswordPolicyPresentation__OnlyAdminPasswordChange")]
    public bool OnlyAdminPasswordChange { get; set; }

    [LocalizedName(ResourceKey = "PasswordPolicyPresentation__PasswordExpirationDays")]
    public int PasswordExpirationDays { get; set; }

    [LocalizedName(ResourceKey = "PasswordPolicyPresentation__EnforceStrongPassword")]
    public bool EnforceStrongPassword { get; set; }

    [LocalizedName(ResourceKey = "PasswordPolicyPresentation__StrongPasswordMinLength")]
    [IgnoreIf("EnforceStrongPassword", false)]
    public int StrongPasswordMinLength { get; set; }

    [LocalizedName(ResourceKey = "PasswordPolicyPresentation__StrongPasswordRequireUppercase")]
    [IgnoreIf("EnforceStrongPassword", false)]
    public bool StrongPasswordRequireUppercase { get; set; }

    [LocalizedName(ResourceKey = "PasswordPolicyPresentation__StrongPasswordRequireDigits")]
    [IgnoreIf("EnforceStrongPassword", false)]
    public bool StrongPasswordRequireDigits { get; set; }

    [LocalizedName(ResourceKey = "PasswordPolicyPresentation__StrongPasswordRequireSpecialChars")]
    [IgnoreIf("EnforceStrongPassword", false)]
    public bool StrongPasswordRequireSpecialChars { get; set; }

    [LocalizedName(ResourceKey = "PasswordPolicyPresentation__StrongPasswordRequireUniqueChars")]
    [IgnoreIf("EnforceStrongPassword", false)]
    public bool StrongPasswordRequireUniqueChars { get; set; }

    [LocalizedName(ResourceKey = "PasswordPolicyPresentation__StrongPasswordRequireNoSequential")]
    [IgnoreIf("EnforceStrongPassword", false)]
    public bool StrongPasswordRequireNoSequential { get; set; }

    [LocalizedName(ResourceKey = "PasswordPolicyPresentation__StrongPasswordCheckDictionary")]
    [IgnoreIf("EnforceStrongPassword", false)]
    public bool StrongPasswordCheckDictionary { get; set; }

    [LocalizedName(ResourceKey = "PasswordPolicyPresentation__StrongPasswordRequireUnique")]
    [IgnoreIf("EnforceStrongPassword", false)]
    public bool StrongPasswordRequireUnique { get; set; }

    /// <summary>
    /// Leaves every option at its default: false for the flags, and zero for the day count and the
    /// minimum length.
    /// </summary>
    public PasswordPolicyPresentation() { }

    /// <summary>
    /// Reads policyModel directly, so a null argument throws NullReferenceException. Some names
    /// differ between the two sides. PasswordTTL_Days becomes PasswordExpirationDays, and
    /// CheckOldPasswords becomes StrongPasswordRequireUnique. That is separate from
    /// StrongPasswordRequireUniqueChars, which holds PwdChars_NoRepeat.
    /// </summary>
    public PasswordPolicyPresentation(PasswordPolicy policyModel)
    {
        OnlyAdminPasswordChange = policyModel.AdminPasswordChange;
        PasswordExpirationDays = policyModel.PasswordTTL_Days;
        EnforceStrongPassword = policyModel.EnforcePasswordCheck;
        StrongPasswordMinLength = policyModel.MinPasswordLength;
        StrongPasswordRequireUppercase = policyModel.PwdChars_Upper;
        StrongPasswordRequireDigits = policyModel.PwdChars_Digits;
        StrongPasswordRequireSpecialChars = policyModel.PwdChars_Special;
        StrongPasswordRequireUniqueChars = policyModel.PwdChars_NoRepeat;
        StrongPasswordRequireNoSequential = policyModel.PwdChars_NoSequential;
        StrongPasswordCheckDictionary = policyModel.PwdChars_CheckDictonary;
        StrongPasswordRequireUnique = policyModel.CheckOldPasswords;
    }

    /// <summary>
    /// Builds a new PasswordPolicy rather than updating an existing one, and sets exactly the
    /// eleven properties mapped in the constructor. The mapping is symmetric, so a policy passed
    /// through the constructor and back gives equal values for those properties. Any other
    /// PasswordPolicy members are left as the object initializer leaves them.
    /// </summary>
    public PasswordPolicy ToModel()
    {
        return new PasswordPolicy
        {
            AdminPasswordChange = OnlyAdminPasswordChange,
            PasswordTTL_Days = PasswordExpirationDays,
            EnforcePasswordCheck = EnforceStrongPassword,
            MinPasswordLength = StrongPasswordMinLength,
            PwdChars_Upper = StrongPasswordRequireUppercase,
            PwdChars_Digits = StrongPasswordRequireDigits,
            PwdChars_Special = StrongPasswordRequireSpecialChars,
            PwdChars_NoRepeat = StrongPasswordRequireUniqueChars,
            PwdChars_NoSequential = StrongPasswordRequireNoSequential,
            PwdChars_CheckDictonary = StrongPasswordCheckDictionary,
            CheckOldPasswords = StrongPasswordRequireUnique
        };
    }
}
