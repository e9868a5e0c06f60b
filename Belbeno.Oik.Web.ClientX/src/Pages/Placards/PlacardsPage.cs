/*
 * Shows the placard list as a sortable, filterable grid inside a card, with a toolbar that
 * refreshes the list or opens one report over all placards. OnInitializedAsync sets the page
 * title, decides from the current user whether removal is allowed, and runs the first load through
 * UpdatePlacards. UpdatePlacards fetches the placards, attaches each one's type from the
 * infrastructure lookup, and sends their Tob values to UpdateModelInfo. Only after that does it
 * store the list in _placards. Rendering follows _placards: null shows a busy indicator, an empty
 * list shows a not-found message, and anything else shows the grid. Row buttons open the placard's
 * place on its scheme or remove it and reload.
 */
using System.Collections.Generic;
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using L = Belbeno.Oik.Web.ClientX.Resources.Localization.L;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Threading.Tasks;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Placards
{
    [Authorize]
    [Route("/placards")]
    public class PlacardsPage : OikPage
    {
        [Inject] private IOikHttpApi Api { get; set; }

        [Inject] private IInfrastructure Infrastructure { get; set; }

        [Inject] private INavService NavService { get; set; }

        [Inject] private IPlacardsService PlacardsService { get; set; }

        /// <summary>
        /// Stays null until a load succeeds, and both the render and the report button read null as
        /// "not loaded yet". Each reload replaces the whole list; the shown code never changes it
        /// in place.
        /// </summary>
        private List<PlacardEntity> _placards;
        /// <summary>
        /// Set once at initialization; for anonymous users every row's remove button is rendered
        /// disabled.
        /// </summary>
        private bool _canRemovePlacards;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The toolbar goes into the section named "toolbar", so it appears wherever the layout
            // shows that section rather than inside this page's markup. It is emitted before the
            // null check, so the buttons are there while the list is still loading.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionName", "toolbar");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildToolbar);
            builder.CloseComponent();

            // If the first load fails, _placards stays null, so the busy indicator remains after
            // the error toast.
            if (_placards == null)
            {
                builder.OpenComponent<BusyIndicator>(13);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<SurfaceContainer>(14);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<SurfaceCard>(16);
                container.AddAttribute(17, "ChildContent", (RenderFragment)BuildCardContent);
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Refresh calls UpdatePlacards directly. The report button is disabled while the list is
        /// null or empty, matching the null guard in OpenReportAll.
        /// </summary>
        private void BuildToolbar(RenderTreeBuilder toolbar)
        {
            toolbar.OpenComponent<ButtonToolbarIconBelbeno>(3);
            toolbar.AddComponentParameter(4, "Glyph", BelbenoGlyph.Refresh);
            toolbar.AddComponentParameter(5, "title", L.Button_Refresh);
            toolbar.AddComponentParameter(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdatePlacards));
            toolbar.CloseComponent();

            toolbar.OpenComponent<ButtonToolbarIconBelbeno>(8);
            toolbar.AddComponentParameter(9, "Glyph", BelbenoGlyph.OpenReport);
            toolbar.AddComponentParameter(10, "title", L.Button_OpenReport);
            toolbar.AddComponentParameter(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenReportAll));
            toolbar.AddComponentParameter(12, "disabled", _placards.IsNullOrEmpty());
            toolbar.CloseComponent();
        }

        private void BuildCardContent(RenderTreeBuilder card)
        {
            // Reached only when _placards is non-null, because BuildRenderTree returns earlier
            // otherwise. An empty API result therefore shows a message instead of an empty grid.
            if (_placards.Count == 0)
            {
                card.OpenElement(18, "div");
                card.AddContent(19, L.Placards_PlacardsNotFound);
                card.CloseElement();
                return;
            }

            // Columns are bound by property name through Field, and that binding drives sorting
            // and the filter menus. The templates below change only how a cell looks.
            card.OpenComponent<TelerikGrid<PlacardEntity>>(20);
            card.AddComponentParameter(21, "Data", _placards);
            card.AddComponentParameter(22, "Sortable", true);
            card.AddComponentParameter(23, "Resizable", true);
            card.AddComponentParameter(24, "FilterMode", GridFilterMode.FilterMenu);
            card.AddComponentParameter(25, "Size", "sm");
            card.AddComponentParameter(26, "Height", "100%");
            card.AddComponentParameter(27, "Class", "grid-no-scroll");
            card.AddComponentParameter(28, "GridColumns", (RenderFragment)BuildGridColumns);
            card.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers are fixed literals, so Blazor's diff can match each column and element
        /// between renders.
        /// </summary>
        private void BuildGridColumns(RenderTreeBuilder columns)
        {
            columns.OpenComponent<GridColumn>(29);
            columns.AddComponentParameter(30, "Field", "TypeName");
            columns.AddComponentParameter(31, "Title", L.Placards__Grid_Type);
            columns.AddComponentParameter(32, "Width", "150px");
            columns.AddComponentParameter(33, "FilterMenuType", (FilterMenuType?)FilterMenuType.CheckBoxList);
            // Renders the type's SvgIcon as raw markup. Placards whose TypeId was not found in
            // PlacardTypes were not given a Type by UpdatePlacards; for a null Type the
            // null-conditional yields an empty string and the cell is blank. Sorting and filtering
            // still use TypeName.
            columns.AddAttribute(34, "Template", (RenderFragment<object>)(item => cell =>
            {
                var placard = item as PlacardEntity;
                cell.AddContent(35, (MarkupString)(placard.Type?.SvgIcon ?? string.Empty));
            }));
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(37);
            columns.AddComponentParameter(38, "Field", "Operator");
            columns.AddComponentParameter(39, "Title", L.Placards__Grid_Username);
            columns.AddComponentParameter(40, "Width", "200px");
            columns.AddComponentParameter(41, "FilterMenuType", (FilterMenuType?)FilterMenuType.CheckBoxList);
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(43);
            columns.AddComponentParameter(44, "Field", "CreatedTime");
            columns.AddComponentParameter(45, "Width", "150px");
            columns.AddComponentParameter(46, "Title", L.Placards__Grid_CreatedTime);
            columns.AddAttribute(47, "Template", (RenderFragment<object>)(item => cell =>
            {
                var placard = item as PlacardEntity;
                cell.OpenComponent<CellDateTime>(48);
                // CreatedTime is passed to CellDateTime as a DateTime?, which is the type used for
                // that parameter here.
                cell.AddComponentParameter(49, "DateTime", (DateTime?)placard.CreatedTime);
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(51);
            columns.AddComponentParameter(52, "Field", "LocationScheme");
            columns.AddComponentParameter(53, "Title", L.Placards__Grid_Location);
            columns.AddComponentParameter(54, "Width", "250px");
            columns.AddComponentParameter(55, "FilterMenuType", (FilterMenuType?)FilterMenuType.CheckBoxList);
            // Stacks the object name above the scheme name, which is shown as secondary text.
            // Sorting and filtering use LocationScheme only.
            columns.AddAttribute(56, "Template", (RenderFragment<object>)(item => cell =>
            {
                var placard = item as PlacardEntity;
                cell.OpenElement(57, "div");
                cell.AddAttribute(58, "class", "flex flex-col");
                cell.OpenElement(59, "span");
                cell.AddContent(60, placard.LocationObject);
                cell.CloseElement();
                cell.OpenComponent<SecondaryText>(62);
                cell.AddAttribute(63, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(64, placard.LocationScheme)));
                cell.CloseComponent();
                cell.CloseElement();
            }));
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(66);
            columns.AddComponentParameter(67, "Field", "Index");
            columns.AddComponentParameter(68, "Title", L.Placards__Grid_Index);
            columns.AddComponentParameter(69, "Width", "100px");
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(71);
            columns.AddComponentParameter(72, "Field", "Comment");
            columns.AddComponentParameter(73, "Title", L.Placards__Grid_Comment);
            columns.AddComponentParameter(74, "Width", "250px");
            columns.CloseComponent();

            // This column has no Field, so no property is bound to it; it holds only the row's
            // action buttons.
            columns.OpenComponent<GridColumn>(76);
            columns.AddComponentParameter(77, "Width", "80px");
            columns.AddAttribute(78, "Template", (RenderFragment<object>)(item => cell =>
            {
                var placard = item as PlacardEntity;
                cell.OpenElement(79, "div");
                cell.AddAttribute(80, "class", "flex");

                cell.OpenComponent<ButtonFlatIconBelbeno>(81);
                cell.AddComponentParameter(82, "Glyph", BelbenoGlyph.OpenScheme);
                // Each lambda captures the placard of its own row, so a click acts on that row's
                // entity.
                cell.AddComponentParameter(83, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenScheme(placard)));
                cell.AddComponentParameter(84, "title", L.Button_OpenScheme);
                cell.CloseComponent();

                cell.OpenComponent<ButtonFlatIconBelbeno>(86);
                cell.AddComponentParameter(87, "Glyph", BelbenoGlyph.Delete);
                cell.AddComponentParameter(88, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(placard)));
                cell.AddComponentParameter(89, "title", L.Placards__Grid_Remove);
                // Disabled for anonymous users, per the flag set in OnInitializedAsync.
                cell.AddComponentParameter(90, "disabled", !_canRemovePlacards);
                cell.AddComponentParameter(91, "class", "!text-alert-brush");
                cell.CloseComponent();

                cell.CloseElement();
            }));
            columns.CloseComponent();
        }

        /// <summary>
        /// Sets the title and the remove permission before awaiting the first load. Any render
        /// before the load finishes shows the busy indicator.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            SetTitleAndIcon(L.Nav_Placards, PageIcon.Placards);
            _canRemovePlacards = !Infrastructure.User.IsAnonymous;

            await UpdatePlacards();
        }

        /// <summary>
        /// Any exception from the fetch or from the model-info update becomes an error toast and
        /// leaves _placards as it was. A failed refresh therefore keeps showing the previous list.
        /// </summary>
        private async Task UpdatePlacards()
        {
            try
            {
                var placards = await Api.GetPlacards();

                // Unknown TypeIds are skipped instead of failing the whole load.
                foreach (var entity in placards)
                {
                    if (Infrastructure.PlacardTypes.TryGetValue(entity.TypeId, out var type))
                        entity.Type = type;
                }
                
                // The list is stored only after UpdateModelInfo completes, so the grid never shows
                // placards before that call has finished. For three placards, a list of three Tob
                // values is sent, in the same order and with duplicates kept.
                var tobEnumerable = placards.Select(static x => x.Tob).ToList();
                await Api.UpdateModelInfo(tobEnumerable);
                _placards = placards;
            }
            catch (Exception)
            {
                ShowToastError(L.Query_Error);
            }
        }

        private void OpenScheme(PlacardEntity entity)
        {
            // The object id picks the element to highlight on the scheme.
            NavService.OpenSchemeAndHighlightElement(entity.LocationSchemeId, entity.Tob.Object);
        }

        /// <summary>
        /// The guard covers a call made before the first load, although the toolbar button is
        /// already disabled then. The whole loaded list is handed to report navigation.
        /// </summary>
        private void OpenReportAll()
        {
            if (_placards == null) return;

            NavService.OpenReport(_placards);
        }

        /// <summary>
        /// Waits for the removal before reloading, so the refreshed list already reflects it. If
        /// RemovePlacard throws, the exception is not caught here and the reload does not run.
        /// </summary>
        private async Task Remove(PlacardEntity entity)
        {
            await PlacardsService.RemovePlacard(entity);

            await UpdatePlacards();
        }
    }
}
