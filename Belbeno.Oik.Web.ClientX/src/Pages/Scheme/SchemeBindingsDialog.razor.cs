/*
 * Shows the bindings of a scheme element in a dialog, sorted into four sections: telemetry
 * statuses, telemetry analogs, technical parameters and linked documents. OnInitialized filters
 * Bindings by Mode and sorts each one into one of four private lists. It then subscribes to change
 * notifications of the status and analog tags, and Dispose removes those handlers from the same
 * lists. BuildRenderTree draws a headline plus one table per non-empty list. Document rows carry
 * three buttons that hand the binding's Value to the navigation service.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Scheme;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Scheme
{
    [Authorize]
    public class SchemeBindingsDialog : ComponentBase, IDisposable
    {
        [Parameter, EditorRequired] public SchemeBindingsMode Mode { get; set; }
        /// <summary>
        /// Read only in OnInitialized, which Blazor runs once per component instance, so the
        /// sections reflect the list as it was when the dialog was first created.
        /// </summary>
        [Parameter, EditorRequired] public List<TobBinding> Bindings { get; set; } = new();
        /// <summary>
        /// Forwarded unchanged to both telemetry tables as their CustomOpenSchemeHandler.
        /// </summary>
        [Parameter, EditorRequired] public EventCallback<TmAddr> OnTmAddrFocusRequested { get; set; }
        /// <summary>
        /// Invoked only before opening a document in the current tab; the new-tab and overview
        /// buttons leave the dialog open.
        /// </summary>
        [Parameter] public EventCallback OnCloseRequested { get; set; }

        [Inject] private IInfrastructure Infrastructure { get; set; } = default!;
        [Inject] private INavService NavService { get; set; } = default!;

        /// <summary>
        /// These four lists are filled in OnInitialized and read by BuildRenderTree. The two
        /// telemetry lists also define which objects carry the Refresh handler, so they must keep
        /// the same contents until Dispose runs.
        /// </summary>
        private readonly List<TmStatus> _tmStatuses = new();
        private readonly List<TmAnalog> _tmAnalogs = new();
        private readonly List<BindingNameValue> _techParams = new();
        private readonly List<BindingNameValue> _techDocuments = new();

        /// <summary>
        /// The headline is always drawn, but each section appears only when its list has at least
        /// one entry, so a Mode that matches nothing yields just the headline.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "p-4");

            builder.OpenComponent<Headline>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, Mode.ToDisplayName())));
            builder.CloseComponent();

            if (_tmStatuses.Count > 0)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "mt-4");
                builder.OpenComponent<TableTmStatuses>(7);
                // The parent's callback is rewrapped with this component as receiver, so the table
                // raises it through this dialog.
                builder.AddComponentParameter(8, "CustomOpenSchemeHandler", EventCallback.Factory.Create<TmAddr>(this, OnTmAddrFocusRequested));
                builder.AddComponentParameter(9, "Statuses", _tmStatuses);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_tmAnalogs.Count > 0)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "mt-4");
                builder.OpenComponent<TableTmAnalogs>(12);
                builder.AddComponentParameter(13, "CustomOpenSchemeHandler", EventCallback.Factory.Create<TmAddr>(this, OnTmAddrFocusRequested));
                builder.AddComponentParameter(14, "Analogs", _tmAnalogs);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_techParams.Count > 0)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "mt-4");
                builder.OpenComponent<TelerikGrid<BindingNameValue>>(17);
                builder.AddComponentParameter(18, "Data", _techParams);
                builder.AddComponentParameter(19, "Size", "sm");
                builder.AddComponentParameter(20, "Class", "max-w-[610px] grid-no-scroll");
                builder.AddComponentParameter(21, "GridColumns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<GridColumn>(22);
                    columns.AddComponentParameter(23, "Field", nameof(BindingNameValue.Name));
                    columns.AddComponentParameter(24, "Title", L.Common_Name);
                    columns.AddComponentParameter(25, "Width", "300px");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(27);
                    columns.AddComponentParameter(28, "Field", nameof(BindingNameValue.Value));
                    columns.AddComponentParameter(29, "Title", L.Common_Value);
                    columns.AddComponentParameter(30, "Width", "300px");
                    columns.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_techDocuments.Count > 0)
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "mt-4");
                builder.OpenComponent<TelerikGrid<BindingNameValue>>(33);
                builder.AddComponentParameter(34, "Data", _techDocuments);
                builder.AddComponentParameter(35, "Size", "sm");
                builder.AddComponentParameter(36, "Class", "max-w-[610px] grid-no-scroll");
                builder.AddComponentParameter(37, "GridColumns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<GridColumn>(38);
                    columns.AddComponentParameter(39, "Field", nameof(BindingNameValue.Name));
                    columns.AddComponentParameter(40, "Title", L.Common_Document);
                    columns.AddComponentParameter(41, "Width", "300px");
                    columns.CloseComponent();

                    columns.OpenComponent<GridColumn>(43);
                    columns.AddComponentParameter(44, "Width", "300px");
                    // The grid passes each row as an object, so it is cast back to
                    // BindingNameValue; the click lambdas below capture that row's own instance.
                    columns.AddAttribute(45, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        var binding = context as BindingNameValue;

                        cell.OpenElement(46, "div");
                        cell.AddAttribute(47, "class", "flex");

                        cell.OpenComponent<ButtonFlatIconBelbeno>(48);
                        cell.AddComponentParameter(49, "Glyph", BelbenoGlyph.OpenInNewTab);
                        // Opens in the current tab; OpenDocumentInThisTab first asks the parent to
                        // close the dialog.
                        cell.AddComponentParameter(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDocumentInThisTab(binding!)));
                        cell.AddComponentParameter(51, "title", L.Button_Open + " " + L.Common_InThisTab);
                        cell.CloseComponent();

                        cell.OpenComponent<ButtonFlatIconBelbeno>(53);
                        cell.AddComponentParameter(54, "Glyph", BelbenoGlyph.OpenInNewTab);
                        cell.AddComponentParameter(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDocumentInNewTab(binding!)));
                        cell.AddComponentParameter(56, "title", L.Button_Open + " " + L.Common_InNewTab);
                        cell.CloseComponent();

                        cell.OpenComponent<ButtonFlatIconBelbeno>(58);
                        cell.AddComponentParameter(59, "Glyph", BelbenoGlyph.OpenWindows);
                        cell.AddComponentParameter(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDocumentInOverview(binding!)));
                        cell.AddComponentParameter(61, "title", L.Button_Open + " " + L.Common_InOverview);
                        cell.CloseComponent();

                        cell.CloseElement();
                    }));
                    columns.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Start from empty lists, so a repeated call does not add the same bindings twice.
            _tmStatuses.Clear();
            _tmAnalogs.Clear();
            _techParams.Clear();
            _techDocuments.Clear();

            foreach (var b in Bindings)
            {
                // Bindings whose type does not fit the current Mode are skipped before any
                // sorting.
                if (!b.BindingType.FitsTo(Mode))
                    continue;

                // The first matching branch wins, and the tag type is checked before the binding
                // type. For example, a TechParam binding whose TmTag is a TmAnalog goes to the
                // analogs table, not to the parameters grid. A binding that matches no branch is
                // dropped.
                if (b.TmTag is TmStatus s) _tmStatuses.Add(s);
                else if (b.TmTag is TmAnalog a) _tmAnalogs.Add(a);
                else if (b.BindingType == TobBindingType.TechParam) _techParams.Add(new BindingNameValue(b.Name, b.Value));
                else if (b.BindingType is TobBindingType.DocumentTech or TobBindingType.DocumentOperLock or TobBindingType.DocumentGroundOperLock
                    or TobBindingType.DocumentRelayProtection or TobBindingType.DocumentForContextMenu
                    or TobBindingType.DocumentForClickThisTab or TobBindingType.DocumentForClickNewTab or TobBindingType.DocumentForClickOverview)
                    _techDocuments.Add(new BindingNameValue(b.Name, b.Value));
            }

            // Subscription has to come after the lists are filled, because it only walks the tags
            // already collected there.
            SubscribeToTmChanges();
        }

        private async void OpenDocumentInThisTab(BindingNameValue binding)
        {
            // BindingNameValue turns a null value into an empty string, so this one check covers
            // both null and empty and skips navigation.
            if (string.IsNullOrEmpty(binding.Value)) return;

            // The close request is awaited before navigation, so the dialog is dismissed before
            // the document opens in the same tab.
            await OnCloseRequested.InvokeAsync();
            await NavService.OpenDocumentInThisTab(binding.Value);
        }

        private async void OpenDocumentInNewTab(BindingNameValue binding)
        {
            if (string.IsNullOrEmpty(binding.Value)) return;

            await NavService.OpenDocumentInNewTab(binding.Value);
        }

        private async void OpenDocumentInOverview(BindingNameValue binding)
        {
            if (string.IsNullOrEmpty(binding.Value)) return;

            await NavService.OpenDocumentInOverview(binding.Value);
        }

        /// <summary>
        /// Re-renders the whole dialog whenever any subscribed status or analog reports a change,
        /// so the tables show the live values.
        /// </summary>
        private void Refresh(object? a, EventArgs? _)
        {
            StateHasChanged();
        }

        private void SubscribeToTmChanges()
        {
            foreach (var s in _tmStatuses) s.PropertyChanged += Refresh;
            foreach (var a in _tmAnalogs) a.PropertyChanged += Refresh;
        }

        /// <summary>
        /// Detaches the handler from exactly the tags that were subscribed. Without this, the tags
        /// would keep a reference to the disposed dialog and keep calling StateHasChanged on it.
        /// </summary>
        private void UnsubscribeFromTmChanges()
        {
            foreach (var s in _tmStatuses) s.PropertyChanged -= Refresh;
            foreach (var a in _tmAnalogs) a.PropertyChanged -= Refresh;
        }

        public void Dispose()
        {
            UnsubscribeFromTmChanges();
        }

        /// <summary>
        /// Rows for the parameter and document grids. Null inputs become empty strings, so the grid
        /// cells and the open checks never see null.
        /// </summary>
        private class BindingNameValue(string name, string value)
        {
            public string Name { get; } = name ?? string.Empty;
            public string Value { get; } = value ?? string.Empty;
        }
    }
}
