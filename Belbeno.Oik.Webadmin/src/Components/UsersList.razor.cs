/*
 * Lists the user accounts known to the server's security store, sorted into categories, and lets
 * an editor change each user's policy and access rights and save them in one batch. On load,
 * access templates are built from the MS_Root tree before any user is read, because ReadUserData
 * clones those templates into each user's SecurityObjects. Selecting a row rebuilds the template
 * options and rights lists for that user and makes it the target of edits. Edits only mark the
 * user as Modified and enable saving; SaveClick then writes every marked user found under _data
 * back to the server.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Tm.Utils;
using Belbeno.Oik.Tm.Native.Interfaces;
using Belbeno.Oik.Webadmin.Extensions;
using Belbeno.Oik.Webadmin.Interfaces;
using Belbeno.Oik.Webadmin.Models;
using Belbeno.Oik.Webadmin.Resources.Localization;
using Belbeno.Oik.Webadmin.Shared;
using Belbeno.Oik.Webadmin.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using FilterDescriptor = Telerik.DataSource.FilterDescriptor;

namespace Belbeno.Oik.Webadmin.Components;

public partial class UsersList : OikPage
{
  #region IoC
  [Inject]
  public IUserContext UserContext { get; set; } = null!;
  [Inject]
  public ILogger<UsersList> Logger { get; set; } = null!;
  #endregion

  /// <summary>
  /// Menu items are rebuilt for the clicked node by OnMenuClick right before the menu is shown, so
  /// this list always belongs to the last node clicked.
  /// </summary>
  private TelerikContextMenu<ContextMenuItem>? _menuRef;
  private IEnumerable<ContextMenuItem> _menuItems = [];

  /// <summary>
  /// Tree list reference; the tree methods below skip their work while it is null.
  /// </summary>
  private TelerikTreeList<IUsersListItem>? _treeRef;

  /// <summary>
  /// User whose policy and rights are shown and edited; set by HandleItemSelected and cleared by
  /// DeleteUser, and the edit handlers do nothing while it is null.
  /// </summary>
  private UsersData? _selectedUser;

  /// <summary>
  /// The first character of a stored user name decides its category: '*' for this one, '.' for
  /// certificate users, anything else for OS users; AddUser adds the same prefixes.
  /// </summary>
  private readonly UsersCategory _oikUsers = new()
  {
    Name = L.UsersList__UserCategory_OikUsers,
    Type = UserCategoryType.Oik
  };

  private readonly UsersCategory _osUsers = new()
  {
    Name = L.UsersList__UserCategory_OsUsers,
    Type = UserCategoryType.Os
  };
  private readonly UsersCategory _certificateUsers = new()
  {
    Name = L.UsersList__UserCategory_CertificateBasedUsers,
    Type = UserCategoryType.Certificate
  };

  private string _searchString = string.Empty;

  private List<IUsersListItem> _data = new();

  /// <summary>
  /// Always holds at most the one user last selected, so the tree highlights that row.
  /// </summary>
  private IEnumerable<IUsersListItem> _selectedItems = new List<IUsersListItem>();

  /// <summary>
  /// Rebuilt for the selected user by PrepareAccessRights; one basic group per security object,
  /// plus one extended group per extended object.
  /// </summary>
  private IEnumerable<IAccessRightsItem> _basicAccessRights = [];
  private IEnumerable<IAccessRightsItem> _extendedAccessRights = [];
  private TelerikSplitter? Splitter { get; set; }


  /// <summary>
  /// One entry for the root node, then one per child node that has ChildNodeProperties. Stays null
  /// when MS_Root is null, and AddUserClick, AddUser and ReadUserData stop early in that case.
  /// </summary>
  private List<SecurityData>? _securityObjectsTemplate;
  private List<string>? _osUserNames;
  /// <summary>
  /// Set by OnChange and cleared by SaveClick; on disposal it decides whether the user is asked to
  /// save pending changes.
  /// </summary>
  private bool _saveEnabled = false;

  /// <summary>
  /// True only when an authentication state exists and its user has the EditSecurity role; adding,
  /// deleting, changing passwords and saving all return early without it.
  /// </summary>
  private bool ModifyAllowed => AuthService is { AuthenticationState: not null } && AuthService.AuthenticationState.User.IsInRole("EditSecurity");
  private bool CanCreateBackup => AuthService is { AuthenticationState: not null } && AuthService.AuthenticationState.User.IsInRole("DirectoryAccess");

  /// <summary>
  /// An empty template value is the "-" option from PrepareUserTemplates, so rights are disabled
  /// only when a real template user is chosen; a missing policy or template also gives false.
  /// </summary>
  public bool RightsDisabled => _selectedUser?.UserPolicy?.UserTemplate is { Value: not "" };
  /// <summary>
  /// Dereferenced with ! in OnAfterRender and OnSplitterResize, so it must be set here on
  /// initialization first.
  /// </summary>
  private UserListContext? _context;

  #region LifeCycle
  protected override async Task OnInitializedAsync()
  {
    try
    {
      _context = UserContext.UserListContext;

      // Nothing is loaded when the root node is missing, leaving the tree empty and the template
      // list null.
      if (OikConn.MS_Root != null)
      {
        PrepareSecurityObjectTemplates(OikConn.MS_Root);
        #region Get Users
        IReadOnlyCollection<string> users = await OikConn.CfsApi.GetOikUsersStrings();

        // Ids follow load order starting at 1; AddUser later picks the lowest id in 1..255 that
        // its category does not use.
        int idCounter = 1;
        foreach (string username in users.ToList())
        {
          UsersCategory? cat;
          // An empty name would throw here and end in the general catch below, which stops the
          // rest of the load.
          switch (username[0])
          {
            case '*':
              cat = _oikUsers;
              break;
            case '.':
              cat = _certificateUsers;
              break;
            default:
              cat = _osUsers;
              break;
          }

          UsersData user = new UsersData
          {
            Id = idCounter++,
            Name = username,
            Category = cat
          };
          // Read before adding, so the user's policy and access masks are already present when the
          // row appears.
          await ReadUserData(user);
          // The user is added only when the category's Children list exists.
          cat.Children?.Add(user);
        }
        _osUserNames = (await OikConn.GetOsUsernames()).ToList();
        #endregion

        // Only these two categories become tree roots; methods that walk _data (AddUser,
        // SaveClick, PrepareUserTemplates) see only their children.
        _data = [_oikUsers, _osUsers];

        await ExpandAll();
      }
    }
    #region Catch
    catch (TmNativeException tne)
    {
      PopupService.ShowToastError(L.UsersList__Error_FailedToLoadUsers);
      // Native errors are logged with their code as well; both catches show the same toast.
      Logger.LogError($"{nameof(OnInitializedAsync)}: {tne.Code} - {tne.Message}");
    }
    catch (Exception ex)
    {
      PopupService.ShowToastError(L.UsersList__Error_FailedToLoadUsers);
      Logger.LogError($"{nameof(OnInitializedAsync)}: {ex.Message}");
    }
    #endregion
  }

  protected override void OnAfterRender(bool firstRender)
  {
    if (firstRender)
    {
      // Restores the splitter layout saved by OnSplitterResize, once, on the first render.
      if (_context!.SplitterState is not null)
        Splitter?.SetState(_context.SplitterState);
    }

    base.OnAfterRenderAsync(firstRender);
  }

  protected override async ValueTask DisposeAsyncCore()
  {
    // Unsaved edits trigger a confirm dialog before disposal; saving happens only if the user
    // agrees.
    if (_saveEnabled is true)
    {
      ConfirmDialogModel model = new(L.Dialog__Confirm__SaveChanges, L.Button__Save, "");
      bool result = await PopupService.ConfirmAsync(model);

      if (result is true)
        SaveClick();
    }

    await base.DisposeAsyncCore();
  }

  #endregion

  #region Private Methods

  #region Data Preparation Methods
  private void PrepareSecurityObjectTemplates(MSTreeNode root)
  {
    // Fetched once and shared by every "pcsrv" entry created below.
    ExtendedRightsDescriptor? extendedRightsDescriptor = OikConn.GetSecurityExtendedRightsDescriptor();

    _securityObjectsTemplate = new List<SecurityData>()
    {
      new()
      {
        Text = LocalizationUtil.GetMsTreeNodeName(root.ProgName),
        ProgName = root.ProgName,
        AccessDescriptor = OikConn.GetSecurityAccessDescriptors(root.ProgName)
      }
    };

    // Without child nodes the template holds only the root entry.
    if (root.Children.Count <= 0)
    {
      return;
    }

    foreach (MSTreeNode node in root.Children)
    {
      // Nodes without ChildNodeProperties are skipped, because each entry needs the node's
      // PipeName.
      if (node.Properties is not ChildNodeProperties nodeProps)
      {
        continue;
      }

      SecurityData data;

      // "pcsrv" nodes get SecurityDataExtended, which ReadUserData, SaveClick and
      // PrepareAccessRights handle with extra extended-data steps.
      if (node.ProgName != "pcsrv")
      {
        data = new SecurityData
        {
          Text = LocalizationUtil.GetMsTreeNodeName(node.ProgName) + " " + nodeProps.PipeName,
          PipeName = nodeProps.PipeName,
          ProgName = node.ProgName,
          AccessDescriptor = OikConn.GetSecurityAccessDescriptors(node.ProgName)
        };
      }
      else
      {
        data = new SecurityDataExtended
        {
          Text = LocalizationUtil.GetMsTreeNodeName(node.ProgName) + " " + nodeProps.PipeName,
          PipeName = nodeProps.PipeName,
          ProgName = node.ProgName,
          AccessDescriptor = OikConn.GetSecurityAccessDescriptors(node.ProgName),
          ExtendedRightsDescriptor = extendedRightsDescriptor
        };
      }

      _securityObjectsTemplate.Add(data);
    }
  }

  /// <summary>
  /// Writes the 32 bits most significant first; for example, x = 5 gives 29 zeros followed by
  /// "101".
  /// </summary>
  private static string ToBinary(uint x)
  {
    var bits = new char[32];
    for (int i = 31; i >= 0; i--)
    {
      int mask = 1 << i;
      bits[31 - i] = (x & mask) != 0 ? '1' : '0';
    }
    return new string(bits);
  }

  /// <summary>
  /// Shows the name without its prefix, followed by the nickname in brackets when one is set, e.g.
  /// "op1 (Shift A)".
  /// </summary>
  private static string GetTreeNodeName(UsersData user)
  {
    string name = user.NoPrefixName;
    string nickname = user.Nickname;

    if (!string.IsNullOrEmpty(nickname))
      return name + " (" + nickname + ")";

    return name;
  }
  #endregion

  #region Event Handlers
  private async Task AddUserClick(UserCategoryType categoryType)
  {
    if (_securityObjectsTemplate is null)
      return;

    string? username;

    // OS users are chosen from the known OS account names; other categories take a typed name.
    if (categoryType == UserCategoryType.Os)
    {
      var selectModel = new SelectDialogModel(
        L.UsersList__Dialog__SelectOsUser, L.Button__Add, _osUserNames);

      // The returned index points into _osUserNames.
      var (isOk, index) = await PopupService.SelectAsync(selectModel);

      username = _osUserNames![index];

      if (!isOk)
        return;
    }
    else
    {
      PromptDialogModel model = new(L.UsersList__Dialog__EnterNewUserName, L.Button__Add,
        string.Empty, PromptDialogModel.PromptType.Text);

      bool result;
      // Asks again while the dialog is confirmed with an empty name; cancelling leaves the loop
      // with result false.
      do
      {
        (result, username) = await PopupService.PromptAsync(model);
      } while (result && string.IsNullOrEmpty(username));

      if (!result)
        return;
    }

    await AddUser(username, categoryType);
  }

  private async Task AddUser(string username, UserCategoryType categoryType)
  {
    try
    {
      if (_securityObjectsTemplate is null || !ModifyAllowed)
        return;

      // Only users of the target category are checked, so the same bare name may exist in another
      // category.
      var users =
        _data.Where(x => x.Children != null && x.CategoryType == categoryType)
          .SelectMany(x => x.Children!.Cast<UsersData>()).ToList();

      if (users.Any(x => x.NoPrefixName == username))
      {
        PopupService.ShowToastError(string.Format(L.UsersList__Error_UserExists, username));
        return;
      }

      // Picks the lowest id in 1..255 not used in this category; used ids {1, 2, 4} give 3. With
      // all 255 taken the set is empty and Min throws InvalidOperationException.
      HashSet<int> ids = Enumerable.Range(1, 255).ToHashSet();
      ids.ExceptWith(users.Select(x => x.Id));

      UsersCategory category;
      switch (categoryType)
      {
        case UserCategoryType.Oik:
          category = _oikUsers;
          break;
        case UserCategoryType.Os:
          category = _osUsers;
          break;
        case UserCategoryType.Certificate:
          category = _certificateUsers;
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(categoryType), categoryType, null);
      }

      UsersData user = new UsersData
      {
        Id = ids.Min(),
        Name = categoryType switch
        {
          UserCategoryType.Oik => "*" + username,
          UserCategoryType.Certificate => "." + username,
          _ => username
        },
        Category = category
      };

      // Writes a zero access mask for the new prefixed name on the first template entry's name
      // prefix (the root node) before its data is read back.
      await OikConn.CfsApi
        .SecSetAccessMask(user.Name, _securityObjectsTemplate.First().AccessDescriptor!.NamePrefix, 0U);

      await ReadUserData(user);

      category.Children?.Add(user);
      _selectedItems = new List<IUsersListItem> { user };
      // Selecting the new user prepares its template options and rights so the editor shows it at
      // once.
      HandleItemSelected(user);

      // Rebind makes the tree show the changed Children list.
      _treeRef?.Rebind();
    }
    #region Catch
    catch (TmNativeException tne)
    {
      Logger.LogError($"{nameof(AddUser)}: {tne.Code} - {tne.Message}");
    }
    #endregion
  }

  private async Task DeleteUser(UsersData user)
  {
    if (!ModifyAllowed)
      return;

    ConfirmDialogModel model = new(L.UsersList__ConfirmDeleteUser, L.Button__Delete, user.NoPrefixName);

    bool confirmed = await PopupService.ConfirmAsync(model);

    if (!confirmed)
      return;

    (uint error, string message) = await OikConn.CfsApi
      .SecDeleteUser(user.Name);

    // A nonzero error code leaves the local tree unchanged, so the user stays visible after a
    // failed delete.
    if (error != 0)
    {
      PopupService.ShowToastError(string.Format(L.UsersList__Error_FailedToDeleteUser, user.Name));
      Logger.LogError("DeleteUser: " + message);
      return;
    }

    // The user is removed locally only after the server reports success.
    user.Category.Children?.Remove(user);
    _selectedUser = null;

    _treeRef?.Rebind();

    PopupService.ShowToast(string.Format(L.UsersList__Message_UserDeleted, user.NoPrefixName));
  }

  private async Task ChangePasswordClick()
  {
    // Needs both a selected user and the EditSecurity role.
    if (_selectedUser is null || !ModifyAllowed)
      return;

    SetPasswordDialogModel model = new(L.UsersList__Dialog_SetUserPassword, _selectedUser.NoPrefixName, "OK");

    var (ok, newPass) = await PopupService.SetPasswordAsync(model);

    if (!ok)
      return;

    (uint error, string message) = await OikConn.CfsApi
      .SecChangeUserPassword(_selectedUser.Name, newPass);

    // On failure the cached policy and rights are kept as they were; they are re-read only after
    // success.
    if (error != 0)
    {
      PopupService.ShowToastError(string.Format(L.UsersList__Error_SetPasswordFailed, _selectedUser.NoPrefixName));
      Logger.LogError($"{nameof(ChangePasswordClick)}: {message}");
      return;
    }

    PopupService.ShowToast(string.Format(L.UsersList__Message_PasswordSet, _selectedUser.NoPrefixName));

    // Policy flags such as PasswordSet change after a password reset, so the data is re-read. The
    // template list and access rights are rebuilt because ReadUserData replaces UserPolicy and the
    // security objects.
    await ReadUserData(_selectedUser);
    PrepareUserTemplates(_selectedUser);
    PrepareAccessRights(_selectedUser);
  }

  private async void SaveClick()
  {
    if (!ModifyAllowed)
      return;

    // Only users marked Modified by OnChange are written, in tree order.
    IEnumerable<UsersData> modified =
      _data.Where(x => x.Children != null).SelectMany(x =>
        x.Children!.Cast<UsersData>().Where(y => y.Modified));

    foreach (UsersData user in modified)
    {
      // Policy is written first, then each object's mask and extended data.
      await OikConn.CfsApi.SecSetUserPolicy(user.Name, user.UserPolicy!.ToModel());

      foreach (SecurityData secObject in user.SecurityObjects
        .Where(secObject => secObject.AccessDescriptor is not null))
      {
        // Masks are written under OName, whereas ReadUserData reads them under NamePrefix plus
        // PipeName.
        if (secObject.EffectiveMask is not null)
          await OikConn.CfsApi.SecSetAccessMask(user.Name, secObject.OName, (uint)secObject.EffectiveMask);

        // ReadUserData sets ExtendedUserData on every extended object, either from the server or
        // as a fresh presentation, which the ! here relies on.
        if (secObject is SecurityDataExtended dataExtended)
        {
          await OikConn.CfsApi
            .SecSetExtendedUserData(secObject.AccessDescriptor?.NamePrefix,
              secObject.PipeName,
              user.Name,
              dataExtended.ExtendedUserData!.ToModel());
        }
      }

      // Each user is unmarked only after all of its writes complete.
      user.Modified = false;
    }

    _saveEnabled = false;
    // Re-renders through InvokeAsync so the disabled save state shows.
    await InvokeAsync(StateHasChanged);
  }

  /// <summary>
  /// The property grid hands back an edited model; other model types are ignored, and the selected
  /// user takes the new one.
  /// </summary>
  private void OnPoliciesChange(IPropertyGridModel newModel)
  {
    if (_selectedUser is null || newModel is not UserPolicyPresentation newVal)
      return;

    _selectedUser.UserPolicy = newVal;

    OnChange();
  }

  /// <summary>
  /// Replaces the extended data on the given object, but OnChange marks the selected user as
  /// modified.
  /// </summary>
  private void OnExtendedDataChange(SecurityDataExtended obj, IPropertyGridModel newModel)
  {
    if (newModel is not ExtendedUserDataPresentation newVal)
      return;

    obj.ExtendedUserData = newVal;

    OnChange();
  }

  private void OnChange()
  {
    if (_selectedUser is null)
      return;

    _selectedUser.Modified = true;
    _saveEnabled = true;
  }
  #endregion
  #region Tree methods
  private async Task UpdateFilter()
  {
    // An empty search string clears the filter; otherwise the composite filter below is applied.
    TreeListState<IUsersListItem> state =
      new TreeListState<IUsersListItem>()
      {
        SearchFilter = string.IsNullOrEmpty(_searchString) ? null : CreateSearchFilter(),
      };

    if (_treeRef is null)
      return;

    await _treeRef.SetStateAsync(state);
  }

  /// <summary>
  /// One Contains filter is built per field and joined with Or, so a row matches if any field
  /// contains the search text.
  /// </summary>
  private static readonly List<string> SearchFields = ["Name"];

  private IFilterDescriptor CreateSearchFilter()
  {
    string searchValue = _searchString;

    CompositeFilterDescriptor filter = new CompositeFilterDescriptor()
    {
      LogicalOperator = FilterCompositionLogicalOperator.Or
    };

    foreach (FilterDescriptor item in SearchFields.Select(field =>
               new FilterDescriptor(field, FilterOperator.Contains, searchValue)))
    {
      // The member type is set so the filter compares the field as a string.
      item.MemberType = typeof(string);
      filter.FilterDescriptors.Add(item);
    }

    return filter;
  }
  #endregion
  #region Data preparation methods
  /// <summary>
  /// Reloads the policy and rebuilds SecurityObjects from fresh template clones, so any unsaved
  /// rights edits on this user are discarded. Failed reads do not stop the method: a failed policy
  /// read keeps the previous UserPolicy, a failed mask read gives 0, and failed extended data gives
  /// an empty presentation carrying the user's id.
  /// </summary>
  private async Task ReadUserData(UsersData users)
  {
    try
    {
      UserPolicy policy = await OikConn.CfsApi.SecGetUserPolicy(users.Name);
      users.UserPolicy = policy.ToPresentation();
    }
    catch
    {
    }

    if (_securityObjectsTemplate is null)
      return;

    // Cleared first so re-reading a user does not duplicate its objects.
    users.SecurityObjects.Clear();

    foreach (SecurityData data in _securityObjectsTemplate)
    {
      users.SecurityObjects.Add(data.Clone());
    }

    foreach (SecurityData secObject in users.SecurityObjects)
    {
      try
      {
        uint mask = await OikConn.CfsApi
          .SecGetAccessMask(users.Name, secObject.AccessDescriptor!.NamePrefix + secObject.PipeName);
        secObject.EffectiveMask = mask;
      }
      catch
      {
        secObject.EffectiveMask = 0x00U;
      }

      if (secObject is SecurityDataExtended dataExtended)
      {
        try
        {
          ExtendedUserData exusrDat =
            await OikConn.CfsApi.SecGetExtendedUserData(secObject.AccessDescriptor!.NamePrefix, secObject.PipeName,
              users.Name);
          dataExtended.ExtendedUserData = exusrDat.ToPresentation();
        }
        catch
        {
          dataExtended.ExtendedUserData = new ExtendedUserDataPresentation { UserId = users.Id };
        }

        // Ignore rules come from the shared extended rights descriptor and apply whether the data
        // was read or made up as a fallback.
        dataExtended.ExtendedUserData.SetIgnoreRules(dataExtended.ExtendedRightsDescriptor);
      }
    }
  }

  /// <summary>
  /// Predefined users get no template options. Others get a "-" entry with empty value, then the
  /// names of all other users under _data; for example, with users *a, *b and c, selecting *a
  /// offers "-", *b and c.
  /// </summary>
  private void PrepareUserTemplates(UsersData users)
  {
    if (users.UserPolicy!.Predefined)
      return;

    List<TextValueItem<string>> templates = new()
    {
      new TextValueItem<string>
      {
        Value = "",
        Text = "-"
      }
    };

    IEnumerable<TextValueItem<string>> userNames =
      _data.Where(x => x.Children != null)
        .SelectMany(x => x.Children!.Where(y => y.Name != users.Name)
          .Select(y => new TextValueItem<string> { Value = y.Name, Text = y.Name }));

    templates.AddRange(userNames);

    users.UserPolicy!.UserTemplate.Options = templates;
  }

  /// <summary>
  /// Replaces both page-level rights lists, so only the last user prepared is shown.
  /// </summary>
  private void PrepareAccessRights(UsersData data)
  {
    List<IAccessRightsItem> basicRightsItems = new List<IAccessRightsItem>();
    List<IAccessRightsItem> extendedRightsItems = new List<IAccessRightsItem>();

    foreach (SecurityData item in data.SecurityObjects)
    {
      basicRightsItems.Add(PrepareBasicItem(item));

      if (item is SecurityDataExtended extItem)
        extendedRightsItems.Add(PrepareExtendedItem(extItem));
    }

    _basicAccessRights = basicRightsItems;
    _extendedAccessRights = extendedRightsItems;
  }

  private IAccessRightsItem PrepareBasicItem(SecurityData item)
  {
    BasicAccessRightGroup group = new BasicAccessRightGroup()
    {
      SecurityData = item,
    };

    // Without a mask or descriptor the group has no children, so no individual rights are shown
    // for it.
    if (item.EffectiveMask is null || item.AccessDescriptor is null)
      return group;

    group.Children = new List<IAccessRightsItem>();

    // One item per mask in the descriptor, with the description in the page language or its first
    // available value.
    foreach (BasicAccessRightItem value in item.AccessDescriptor.AccessMasks
      .Select(right => new BasicAccessRightItem
      {
        Text = right.Description.ValueOrFirst(LangCode),
        SecurityData = item,
        Mask = right.Mask,
      }))
      group.Children.Add(value);

    return group;
  }

  /// <summary>
  /// Turns the flat rights list into groups: each header starts a new group under the root, and
  /// later rights go into the latest group. Rights before any header sit directly under the root;
  /// for example, [A, H1, B, C, H2, D] gives root: A, H1{B, C}, H2{D}.
  /// </summary>
  private IAccessRightsItem PrepareExtendedItem(SecurityDataExtended item)
  {
    ExtendedAccessRightItemsGroup root = new()
    {
      Text = item.Text,
      Children = new List<IAccessRightsItem>()
    };

    ExtendedAccessRightItemsGroup activeGroup = root;

    foreach (ExtendedRight right in item.ExtendedRightsDescriptor!.Rights)
    {
      if (right.IsHeader)
      {
        ExtendedAccessRightItemsGroup newGroup = new()
        {
          Text = right.Description.ValueOrFirst(LangCode),
          Children = new List<IAccessRightsItem>()
        };

        root.Children.Add(newGroup);
        activeGroup = newGroup;
      }
      else
      {
        ExtendedAccessRightItem value = new()
        {
          Text = right.Description.ValueOrFirst(LangCode),
          SecurityData = item,
          ByteIndex = right.ByteIndex
        };

        activeGroup.Children.Add(value);
      }
    }

    return root;
  }

  #endregion

  private void OnRowSelected(TreeListRowClickEventArgs args)
  {
    // Category rows are not users and do not change the selection.
    if (args.Item is not UsersData data)
      return;

    HandleItemSelected(data);
  }

  private void HandleItemSelected(UsersData user)
  {
    // Options and rights are built before the user becomes the selected one, so the editor never
    // shows another user's lists.
    PrepareUserTemplates(user);
    PrepareAccessRights(user);

    _selectedUser = user;

    _selectedItems = new List<IUsersListItem> { user };
  }
  #endregion

  private async Task OnSplitterResize(SplitterResizeEventArgs obj)
  {
    if (Splitter is not null)
    {
      // Stores the splitter layout in the shared user context and persists it, for OnAfterRender
      // to restore.
      _context!.SplitterState = Splitter.GetState();
      await UserContext.SaveContext();
    }
  }

  private async Task ExpandAll()
  {
    if (_treeRef is null)
      return;

    TreeListState<IUsersListItem> state = _treeRef.GetState();

    // Marks exactly the root category list as expanded, replacing any earlier expansion.
    state.ExpandedItems = _data;

    await _treeRef.SetStateAsync(state);
  }

  private async Task ExpandCollapseTreeItem(TreeListRowClickEventArgs args)
  {
    if (_treeRef is null)
      return;

    // Users have no children list, so only category rows toggle.
    if (args.Item is not IUsersListItem item || item.Children is null)
      return;

    TreeListState<IUsersListItem> state = _treeRef.GetState();

    HashSet<IUsersListItem> expandedItems = new HashSet<IUsersListItem>(state.ExpandedItems);

    // TryGetValue finds the stored item equal to the clicked one and removes that one, collapsing
    // the row; otherwise the row is added and expands.
    if (expandedItems.TryGetValue(item, out IUsersListItem? oldItem))
    {
      expandedItems.Remove(oldItem);
    }
    else
    {
      expandedItems.Add(item);
    }

    state.ExpandedItems = expandedItems;

    await _treeRef.SetStateAsync(state);

    args.ShouldRender = true;
  }

  private async Task OnMenuClick(IUsersListItem node, ButtonFlatMenuClickedArgs obj)
  {
    _menuItems = GetMenuItems(node);
    // Items are set before the menu opens at the click position, so the menu shows the options for
    // this node.
    await _menuRef!.ShowAsync(obj.PositionX, obj.PositionY);
  }

  private static IEnumerable<ContextMenuItem> GetMenuItems(IUsersListItem node)
  {
    List<ContextMenuItem> items = [];
    // Categories offer Add and users offer Delete; any other node gets an empty menu.
    switch (node)
    {
      case UsersCategory category:
        items.Add(new ContextMenuItemAdd()
        {
          Text = L.UsersList__Button_AddUser,
          Node = category
        });
        break;
      case UsersData data:
        items.Add(new ContextMenuItemDelete
        {
          Text = L.UsersList__Button_DeleteUser,
          Node = data
        });
        break;
    }
    return items;
  }

  private async Task OnMenuItemClickHandler(ContextMenuItem item)
  {
    // Dispatches on item type; items of any other type do nothing.
    switch (item)
    {
      case ContextMenuItemAdd add:
        await AddUserClick(add.Node.Type);
        break;
      case ContextMenuItemDelete delete:
        await DeleteUser(delete.Node);
        break;
    }
  }

  /// <summary>
  /// Menu item bound by the context menu; subclasses carry the node the chosen action applies to.
  /// </summary>
  private class ContextMenuItem
  {
    public string Text { get; init; } = string.Empty;
    public IEnumerable<ContextMenuItem>? Children { get; set; }
  }
  private class ContextMenuItemAdd : ContextMenuItem
  {
    public UsersCategory Node { get; init; } = null!;
  }
  private class ContextMenuItemDelete : ContextMenuItem
  {
    public UsersData Node { get; init; } = null!;
  }
}
