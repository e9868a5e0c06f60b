using System.ComponentModel.DataAnnotations;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// Property grid model of a user's login policy; Display order sets the row order and the
/// attributes hide or disable rows.
/// </summary>
public class UserPolicyPresentation : IPropertyGridModel
{
    /// <summary>
    /// Gets or Sets the  category name string. \0 - for user.
    /// </summary>
    [Display(Order = 4)]
    [DisableIf(nameof(TemplateUsed), true)]
    [LocalizedName(ResourceKey = "UserPolicyPresentation__UserCategory")]
    public string UserCategory { get; set; } = "";

    /// <summary>
    /// Gets or Sets the sees if the user is blocked. 1 - blocket. 0 - if not.
    /// </summary>

    [Display(Order = 1)]
    [LocalizedName(ResourceKey = "UserPolicyPresentation__IsBlocked")]
    public bool IsBlocked { get; set; }

    /// <summary>
    /// Gets or Sets the flag thet password should be changed during next logon. 1 - password is must be changed during next logon. 0 - if not changed.
    /// </summary>
    [Display(Order = 2)]
    [LocalizedName(ResourceKey = "UserPolicyPresentation__MustChangePassword")]
    public bool MustChangePassword { get; set; }

    /// <summary>
    /// Gets or sets the date and time when User obtaines the right: format YYYYDDMM.
    /// </summary>
    [Display(Order = 6)]
    [LocalizedName(ResourceKey = "UserPolicyPresentation__NotBefore")]
    public DateTime NotBefore { get; set; }

    /// <summary>
    /// Gets or sets the date and time when User obtaines the right: format YYYYDDMM.
    /// </summary>
    [Display(Order = 7)]
    [LocalizedName(ResourceKey = "UserPolicyPresentation__NotAfter")]
    public DateTime NotAfter { get; set; }

    /// <summary>
    /// Gets or Sets the  the number of failed logons (bad password).
    /// </summary>
    [Display(Order = 5)]
    [LocalizedName(ResourceKey = "UserPolicyPresentation__BadLogonLimit")]
    public int BadLogonLimit { get; set; }

    /// <summary>
    /// Gets or Sets the  as a string septed withe string.empty. Max length is 8.
    /// </summary>
    [Display(Order = 8)]
    [Multistring]
    [LocalizedName(ResourceKey = "UserPolicyPresentation__EnabledMacs")]
    public string EnabledMacs { get; set; } = "";

#region predefined
    /// <summary>
    /// Hidden for predefined users; starts with an empty value and no options, which means no
    /// template.
    /// </summary>
    [Display(Order = 3)]
    [IgnoreIf(nameof(Predefined), true)]
    [LocalizedName(ResourceKey = "UserPolicyPresentation__UserTemplate")]
    public SelectorProperty<string> UserTemplate { get; set; } = new SelectorProperty<string>() { Value = "", Options = Enumerable.Empty<TextValueItem<string>>() };
#endregion

#region ignored
    /// <summary>
    /// These fields are kept only to be round-tripped through ToModel and never shown in the grid.
    /// </summary>
    [Ignore]
    public bool Predefined { get; set; }

    [Ignore]
    public bool PasswordSet { get; set; }

    [Ignore]
    public int BadLogonCount { get; set; }
#endregion


    /// <summary>
    /// Any non-empty template value counts as in use, and then disables the category row.
    /// </summary>
    private bool TemplateUsed => !string.IsNullOrEmpty(UserTemplate.Value);

    /// <summary>
    /// Copies every field, including the hidden ones, so saving keeps server-side state such as the
    /// bad logon count.
    /// </summary>
    public UserPolicy ToModel()
    {
        return new UserPolicy()
        {
            Predefined = Predefined,
            PasswordSet = PasswordSet,
            BadLogonCount = BadLogonCount,
            UserTemplate = UserTemplate.Value,
            IsBlocked = IsBlocked,
            MustChangePassword = MustChangePassword,
            NotBefore = NotBefore,
            NotAfter = NotAfter,
            BadLogonLimit = BadLogonLimit,
            EnabledMacs = EnabledMacs,
            UserCategory = UserCategory,
        };
    }
}
