/*
 * Extends a security record with extended-rights flags and editable user data for a property grid.
 * ExtendedUserDataPresentation turns the flags into private hide fields in SetIgnoreRules, and its
 * IgnoreIf attributes name those fields. Until SetIgnoreRules runs, every hide field is false.
 * ToModel then maps the edited values back into ExtendedUserData.
 */
using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Webadmin.Interfaces;

namespace Belbeno.Oik.Webadmin.Models;

/// <summary>
/// Access to some Extended security object for some user.
/// </summary>
public class SecurityDataExtended : SecurityData
{
    /// <summary>
    /// Gets the input data rights for user dedscribed with next flags:
    /// DoUserId, DoGroup, DoUserNick, DoUserPwd, DoKeyId.
    /// </summary>
    public ExtendedRightsDescriptor ExtendedRightsDescriptor { get; set; } = new ExtendedRightsDescriptor();


    /// <summary>
    /// Gets the input data validated to Extended Security rights:
    /// UserId, Group, UserNickname, UserTelecontrolPassword, KeyId.
    /// </summary>
    public ExtendedUserDataPresentation ExtendedUserData { get; set; } = new ExtendedUserDataPresentation();

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns></returns>
    public override SecurityData Clone()
    {
        // Copies the base fields and ExtendedRightsDescriptor but does not assign
        // ExtendedUserData, so the clone holds a new default presentation.
        return new SecurityDataExtended()
        {
            Text = Text,
            ProgName = ProgName,
            PipeName = PipeName,
            EffectiveMask = EffectiveMask,
            AccessDescriptor = AccessDescriptor,
            ExtendedRightsDescriptor = ExtendedRightsDescriptor
        };
    }
}

public class ExtendedUserDataPresentation : IPropertyGridModel
{
    /// <summary>
    /// nameof ties the attribute to the private field, so renaming _hideUserId keeps the two in
    /// step.
    /// </summary>
    [IgnoreIf(nameof(_hideUserId), true)]
    [LocalizedName(ResourceKey = "ExtendedUserDataPresentation__UserId")]
    public int UserId { get; set; }

    [IgnoreIf(nameof(_hideGroup), true)]
    [LocalizedName(ResourceKey = "ExtendedUserDataPresentation__Group")]
    public int Group { get; set; }

    private bool _hideUserId;
    private bool _hideGroup;


    public void SetIgnoreRules(ExtendedRightsDescriptor rightsDescriptor)
    {
        // Only a flag equal to 1 shows its field: DoUserId 1 sets _hideUserId to false, while 0 or
        // 2 set it to true.
        _hideUserId = rightsDescriptor.DoUserId is not 1;
        _hideGroup = rightsDescriptor.DoGroup is not 1;
        _hideUserNickname = rightsDescriptor.DoUserNick is not 1;
        _hideUserTelecontrolPassword = rightsDescriptor.DoUserPwd is not 1;
        _hideKeyId = rightsDescriptor.DoKeyId is not 1;
    }

    /// <summary>
    /// Names differ from the model: Group becomes GroupId and UserTelecontrolPassword becomes
    /// UserPassword. Rights is passed on as the same array.
    /// </summary>
    public ExtendedUserData ToModel() => new ExtendedUserData()
    {
        UserId = UserId,
        GroupId = Group,
        UserNickname = UserNickname,
        UserPassword = UserTelecontrolPassword,
        KeyId = KeyId,
        Rights = Rights,
    };

    #region ignored
    [Ignore]
    [IgnoreIf(nameof(_hideKeyId), true)]
    [LocalizedName(ResourceKey = "ExtendedUserDataPresentation__KeyId")]
    public string KeyId { get; set; } = "";
    #endregion

    [IgnoreIf(nameof(_hideUserNickname), true)]
    [LocalizedName(ResourceKey = "ExtendedUserDataPresentation__UserNickname")]
    public string UserNickname { get; set; } = "";

    private bool _hideUserNickname;

    [Password]
    [IgnoreIf(nameof(_hideUserTelecontrolPassword), true)]
    [LocalizedName(ResourceKey = "ExtendedUserDataPresentation__UserTelecontrolPassword")]
    public string UserTelecontrolPassword { get; set; } = "";

    private bool _hideUserTelecontrolPassword;

    /// <summary>
    /// Kept out of the grid; it defaults to 250 bytes and is carried through to ToModel unchanged.
    /// </summary>
    [Ignore]
    public byte[] Rights { get; set; } = new byte[250];

    private bool _hideKeyId;
}
