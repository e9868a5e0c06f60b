/*
 * Wraps page content in a Telerik mini-mode push drawer. The drawer's top row holds a toggle
 * button, ShortInfo and ServiceControl, and ChildContent sits below it. OnParametersSet builds the
 * menu items from the signed-in user's roles. It builds them only while the list is empty, and
 * clears the list for anonymous users so that a later sign-in rebuilds it. The selected item is
 * matched once from the current URL, then follows the drawer's SelectedItemChanged. _isExpanded
 * mirrors the drawer's state and also picks the toggle button's icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Localization;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.FontIcons;

using Belbeno.Oik.Webadmin.Services;
using Belbeno.Oik.Webadmin.Shared;

namespace Belbeno.Oik.Webadmin.Components
{
    public class Drawer : ComponentBase
    {
        #region DrawerItem
        private class DrawerItem
        {
            public string Text { set; get; } = "";
            public string Url { set; get; } = "";
            public FontIcon Icon { get; set; }
            public bool Separator { get; set; }
        }
        #endregion

        /// <summary>
        /// Filled by the reference capture after the first render; the toggle button uses it, and
        /// clicks can only happen once it is set.
        /// </summary>
        private TelerikDrawer<DrawerItem> _ref = null!;

        private bool _isExpanded;

        private DrawerItem? _selectedItem;
        private List<DrawerItem> _navigablePages = new List<DrawerItem>();

        [Inject] public NavigationManager NavManager { get; set; } = null!;

        [Inject] public IStringLocalizer<MainLayout> i_L10n { set; get; } = null!;

        [CascadingParameter(Name = nameof(AuthService))] public OikAuthenticationService AuthService { get; set; } = null!;

        [Parameter] public RenderFragment? ChildContent { get; set; }

        // Определение иконки для элемента меню.
        private FontIcon MenuIcon => _isExpanded ? FontIcon.ChevronLeft : FontIcon.Menu;


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikDrawer<DrawerItem>>(0);
            builder.AddAttribute(1, "Data", _navigablePages);
            builder.AddAttribute(2, "Expanded", _isExpanded);
            // Keeps _isExpanded in step with the drawer so the Expanded parameter and MenuIcon
            // agree on the next render.
            builder.AddAttribute(3, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, ExpandedChangedHandler));
            builder.AddAttribute(4, "MiniMode", true);
            builder.AddAttribute(5, "Mode", DrawerMode.Push);
            builder.AddAttribute(6, "Class", "overflow-hidden");
            builder.AddAttribute(7, "SelectedItem", _selectedItem);
            // The EventCallback re-renders this component after the assignment, so the new
            // selection is passed back in as SelectedItem.
            builder.AddAttribute(8, "SelectedItemChanged", EventCallback.Factory.Create<DrawerItem>(this, (DrawerItem item) => _selectedItem = item));
            builder.AddAttribute(9, "DrawerContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenElement(10, "div");
                contentBuilder.AddAttribute(11, "class", "drawer-top-row");

                contentBuilder.OpenElement(12, "div");
                contentBuilder.OpenComponent<TelerikButton>(13);
                contentBuilder.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _ref.ToggleAsync()));
                contentBuilder.AddAttribute(15, "Icon", MenuIcon);
                contentBuilder.AddAttribute(16, "Class", "mr-20");
                contentBuilder.CloseComponent();
                contentBuilder.AddMarkupContent(17, "\n                \n                ");
                contentBuilder.OpenComponent<ShortInfo>(18);
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();

                contentBuilder.AddMarkupContent(19, "\n\n            ");

                contentBuilder.OpenElement(20, "div");
                contentBuilder.AddAttribute(21, "class", "mr-6");
                contentBuilder.OpenComponent<ServiceControl.ServiceControl>(22);
                contentBuilder.CloseComponent();
                contentBuilder.CloseElement();

                contentBuilder.CloseElement();

                contentBuilder.AddMarkupContent(23, "\n\n        ");

                contentBuilder.OpenElement(24, "div");
                contentBuilder.AddAttribute(25, "class", "flex flex-grow overflow-auto relative");
                // Page content goes into a scrollable flex area under the top row.
                contentBuilder.AddContent(26, ChildContent);
                contentBuilder.CloseElement();
            }));
            builder.AddComponentReferenceCapture(27, component => _ref = (TelerikDrawer<DrawerItem>)component);
            builder.CloseComponent();
        }

        protected override void OnParametersSet()
        {
            // Null-conditionals tolerate a missing cascade or state; the direct AuthService
            // accesses below run only after the user has been found to be authenticated.
            var authState = AuthService?.AuthenticationState;

            var user = authState?.User.Identity;
            if (user != null && user.IsAuthenticated)
            {
                // Ранее определенные страницы
                if (_navigablePages.Any())
                    return;

                // Home is always the first item; the other items follow in the order of the role
                // checks below, each added only for its role.
                _navigablePages = new List<DrawerItem>
                {
                    new DrawerItem{Text = i_L10n["home"], Url = "/", Icon = FontIcon.Home}
                };

                // Journals appear when the user has any one of the three log-related roles.
                if (AuthService.AuthenticationState.User.IsInRole("Trace")
                    || AuthService.AuthenticationState.User.IsInRole("ReadAdminLog")
                    || AuthService.AuthenticationState.User.IsInRole("ReadSecurityLog"))
                {
                    _navigablePages.Add(new DrawerItem { Text = i_L10n["journals"], Url = "journals", Icon = FontIcon.RecentDocument });
                }

                if (AuthService.AuthenticationState.User.IsInRole("ReadConfig"))
                {
                    _navigablePages.Add(new DrawerItem { Text = i_L10n["settings"], Url = "settings", Icon = FontIcon.Gear });
                }

                if (AuthService.AuthenticationState.User.IsInRole("EditSecurity"))
                {
                    _navigablePages.Add(new DrawerItem { Text = i_L10n["security"], Url = "security", Icon = FontIcon.Shield });
                }

                if (AuthService.AuthenticationState.User.IsInRole("DirectoryAccess"))
                {
                    _navigablePages.Add(new DrawerItem { Text = i_L10n["files"], Url = "files", Icon = FontIcon.Folder });
                }

                if (AuthService.AuthenticationState.User.IsInRole("ServersAccess"))
                {
                    _navigablePages.Add(new DrawerItem { Text = i_L10n["monitors"], Url = "monitors", Icon = FontIcon.Desktop });
                }

                // если текущая страница есть среди элементов, то сделаем ее выбранной в меню
                var page = _navigablePages.FirstOrDefault(p => string.Equals(p.Url, GetCurrentPage(), StringComparison.InvariantCultureIgnoreCase));
                // The current page is compared case-insensitively with each Url. For example,
                // "Settings" matches the item with Url "settings", and the site root yields "/"
                // and matches Home. With no match, the previous selection is kept.
                if (page != null)
                {
                    _selectedItem = page;
                }

                ExpandedChangedHandler(_isExpanded);
            }
            else
            {
                // Emptying the list lets the next authenticated call get past the early return and
                // rebuild the menu for the new user.
                _navigablePages = new List<DrawerItem>();
            }
        }

        // Получаем текущую страницу, на котором пользователь находится в данный момент
        // т.к под меню находится все на одной странице
        // для этого получим базовый uri и вырежем его из всего uri
        // остаток будет текущим uri.
        private string GetCurrentPage()
        {
            var uriWithoutQuery = NavManager.Uri.Split(new char[] { '?' })[0];
            var currentRelativePath = uriWithoutQuery.Substring(Math.Min(NavManager.Uri.Length, NavManager.BaseUri.Length));

            // если после обработки пусто, то да
            if (!string.IsNullOrWhiteSpace(currentRelativePath))
                return currentRelativePath;

            // The root path becomes "/" so that it matches the Home item's Url.
            return "/";
        }

        // сохранение состояния панели
        private void ExpandedChangedHandler(bool value)
        {
            _isExpanded = value;
        }
    }
}
