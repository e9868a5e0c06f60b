using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Models;

namespace Belbeno.Oik.Webadmin.Extensions;

public static class UserPolicyExtensions
{
    /// <summary>
    /// The policy as the property grid shows it (the reverse of UserPolicyPresentation.ToModel); the template
    /// choice gets its options from the users list.
    /// </summary>
    public static UserPolicyPresentation ToPresentation(this UserPolicy policy) => new()
    {
        Predefined = policy.Predefined,
        PasswordSet = policy.PasswordSet,
        BadLogonCount = policy.BadLogonCount,
        UserTemplate = new SelectorProperty<string> { Value = policy.UserTemplate ?? "", Options = Enumerable.Empty<TextValueItem<string>>() },
        IsBlocked = policy.IsBlocked,
        MustChangePassword = policy.MustChangePassword,
        NotBefore = policy.NotBefore,
        NotAfter = policy.NotAfter,
        BadLogonLimit = policy.BadLogonLimit,
        EnabledMacs = policy.EnabledMacs ?? "",
        UserCategory = policy.UserCategory ?? "",
    };
}
