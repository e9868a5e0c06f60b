/*
 * Shows a labelled dropdown of the UI cultures listed in the request localization options, with
 * the current culture preselected. OnInitialized fills the list before the first render. Picking a
 * culture forces a full page load of the relative address Culture/Set. That address carries the
 * chosen culture name and the current path and query, each escaped into its own query parameter.
 */
using System.Collections.Generic;
using System.Globalization;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

using Telerik.Blazor.Components;

namespace Belbeno.Oik.Webadmin.Components
{
    public class CultureSelector : ComponentBase
    {
        #region CultureItem
        /// <summary>
        /// The property names Value and Text match the dropdown's default value and text fields,
        /// since no field names are set below.
        /// </summary>
        private class CultureItem
        {
            public string Value { get; set; } = null!;
            public string Text { get; set; } = null!;
        }
        #endregion

        [Inject] private IStringLocalizer<CultureSelector> i_L10n { set; get; } = null!;
        [Inject] private NavigationManager Navigation { set; get; } = null!;
        [Inject] private IOptions<RequestLocalizationOptions> LocOptions { set; get; } = null!;

        /// <summary>
        /// Taken from the current culture when the component is created, so the dropdown opens on
        /// the culture of the current request.
        /// </summary>
        private string SelectedCulture = CultureInfo.CurrentCulture.Name;
        private List<CultureItem> SupportedCultures = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "for", "culture");
            builder.AddContent(2, i_L10n["change-locale"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(3, "\n");

            builder.OpenComponent<TelerikDropDownList<CultureItem, string>>(4);
            builder.AddAttribute(5, "Data", SupportedCultures);
            builder.AddAttribute(6, "Value", SelectedCulture);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<string>(this, OnDropDownValueChanged));
            builder.AddAttribute(8, "Id", "culture");
            builder.AddAttribute(9, "DropDownListSettings", (RenderFragment)(settingsBuilder =>
            {
                settingsBuilder.OpenComponent<DropDownListPopupSettings>(10);
                // The popup is fixed at 100px high; longer lists scroll inside it.
                settingsBuilder.AddAttribute(11, "Height", "100px");
                settingsBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void OnDropDownValueChanged(string newCulture)
        {
            SelectedCulture = newCulture;

            // Only the path and query are kept, unescaped, so scheme and host are dropped before
            // the return address is built.
            var uri = new System.Uri(Navigation.Uri).GetComponents(
                System.UriComponents.PathAndQuery, System.UriFormat.Unescaped);

            string escaped = System.Uri.EscapeDataString(SelectedCulture);
            // The whole return address is escaped as one parameter value; for example
            // "/settings?tab=2" becomes "%2Fsettings%3Ftab%3D2", so its own "?" and "=" cannot
            // split the outer query.
            string escapedUri = System.Uri.EscapeDataString(uri);
            // The relative address resolves against the base URI, and forceLoad true makes a real
            // HTTP request instead of client-side routing.
            Navigation.NavigateTo($"Culture/Set?culture={escaped}&redirectUri={escapedUri}", true);
        }

        protected override void OnInitialized()
        {
            // The null-forgiving operator assumes SupportedUICultures is configured; if it is
            // null, this loop throws NullReferenceException.
            foreach (var culture in LocOptions.Value.SupportedUICultures!)
            {
                SupportedCultures.Add(new CultureItem()
                {
                    Value = culture.Name,
                    Text = culture.DisplayName.Equals(culture.NativeName) ? culture.DisplayName ?? "" : culture.DisplayName + " (" + culture.NativeName + ")"
                });
            }
        }
    }
}
