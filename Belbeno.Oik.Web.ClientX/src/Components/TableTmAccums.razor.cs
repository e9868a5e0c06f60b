/*
 * Shows a list of TmAccum records in a sortable, resizable Telerik grid with filter menus.
 * BuildRenderTree sets up the grid and hands it BuildColumns as the column fragment, which the
 * grid later runs with its own builder. BuildColumns adds an optional point column, then name,
 * value, load, unit and flags columns, and last an action column. Its two buttons either copy the
 * row's TmAddr through the clipboard service or open the row's scheme. A scheme goes to
 * CustomOpenSchemeHandler when the parent bound one, and to NavService otherwise.
 */
using System.Collections.Generic;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Belbeno.Oik.Web.ClientX.Resources.Localization;

namespace Belbeno.Oik.Web.ClientX.Components
{
    [Authorize]
    public class TableTmAccums : ComponentBase
    {
        //
        // Parameters
        #region

        [Parameter, EditorRequired]
        public List<TmAccum> Accums { get; set; }

        /// <summary>
        /// Nullable switch for the leading point column. BuildColumns tests it with == true, so
        /// both null (parameter not set) and false hide the column.
        /// </summary>
        [Parameter]
        public bool? ShowTmAddrPoint { get; set; }

        /// <summary>
        /// Внешний обработчик для вызова схемы.
        /// </summary>
        [Parameter]
        public EventCallback<TmAddr> CustomOpenSchemeHandler { get; set; }
        #endregion


        //
        // Inject
        #region
        [Inject]
        public INavService NavService { get; set; }

        /// <summary>
        /// Used by the copy button in the action column, which passes it the row's whole TmAddr
        /// rather than a formatted string.
        /// </summary>
        [Inject]
        public IClipboardService Clipboard { get; set; }
        #endregion


        //
        // render
        #region

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            //таблица выводится только при наличии данных
            if (Accums == null || Accums.Count <= 0)
                return;

            // Sequence numbers are literal constants so that Blazor's diff can match frames
            // between renders. Keep them fixed and unique when adding attributes; don't compute
            // them.
            builder.OpenComponent<TelerikGrid<TmAccum>>(0);
            builder.AddAttribute(1, "Data", Accums);
            builder.AddAttribute(2, "Sortable", true);
            builder.AddAttribute(3, "Resizable", true);
            builder.AddAttribute(4, "FilterMode", GridFilterMode.FilterMenu);
            builder.AddAttribute(5, "Size", "sm");
            builder.AddAttribute(6, "Class", "max-w-[990px] max-h-[80svh]");
            // The method group is cast to RenderFragment so that the grid can invoke BuildColumns
            // with its own builder when it renders its columns.
            builder.AddAttribute(7, "GridColumns", (RenderFragment)BuildColumns);
            builder.CloseComponent();
        }

        void BuildColumns(RenderTreeBuilder columns)
        {
            if (ShowTmAddrPoint == true)
            {
                columns.OpenComponent<GridColumn>(8);
                // Field binds the column to the TmAddr property for the grid's sorting and
                // filtering, while the template below only displays its Point.
                columns.AddAttribute(9, "Field", "TmAddr");
                columns.AddAttribute(10, "Title", "№");
                columns.AddAttribute(11, "Width", "70px");
                // The grid passes each row as object, so the template casts it back to TmAccum.
                // For a row whose address point is 5, the cell shows 5 inside a SecondaryNumber.
                columns.AddAttribute(12, "Template", (RenderFragment<object>)(context => cell =>
                {
                    cell.OpenElement(13, "div");
                    cell.OpenComponent<SecondaryNumber>(14);
                    cell.AddAttribute(15, "ChildContent", (RenderFragment)(number =>
                        number.AddContent(16, (context as TmAccum).TmAddr.Point)));
                    cell.CloseComponent();
                    cell.CloseElement();
                }));
                columns.CloseComponent();
            }

            columns.OpenComponent<GridColumn>(17);
            columns.AddAttribute(18, "Field", "Name");
            columns.AddAttribute(19, "Title", L.Common_Name);
            columns.AddAttribute(20, "Width", "300px");
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(22);
            columns.AddAttribute(23, "Field", "ValueString");
            columns.AddAttribute(24, "Title", L.Common_Value);
            columns.AddAttribute(25, "Width", "130px");
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(27);
            columns.AddAttribute(28, "Field", "LoadString");
            columns.AddAttribute(29, "Title", L.Common_Load);
            columns.AddAttribute(30, "Width", "130px");
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(32);
            columns.AddAttribute(33, "Field", "Unit");
            columns.AddAttribute(34, "Title", L.Common_Unit);
            columns.AddAttribute(35, "Width", "120px");
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(37);
            columns.AddAttribute(38, "Field", "Flags");
            columns.AddAttribute(39, "Title", L.Common_Flags);
            columns.AddAttribute(40, "Width", "150px");
            // CellAccumFlags draws the row's Flags value instead of the grid's default text for
            // the field.
            columns.AddAttribute(41, "Template", (RenderFragment<object>)(context => cell =>
            {
                cell.OpenComponent<CellAccumFlags>(42);
                cell.AddAttribute(43, "Flags", (context as TmAccum).Flags);
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            //кнопки действий
            columns.OpenComponent<GridColumn>(45);
            // With no Field, this column is tied to no property and holds only the button
            // template. 70px fits its two buttons.
            columns.AddAttribute(46, "Width", "70px");
            columns.AddAttribute(47, "Template", (RenderFragment<object>)(context => cell =>
            {
                // Both click lambdas capture this row's accum, so each button acts on the row it
                // was rendered in.
                var accum = context as TmAccum;

                cell.OpenElement(48, "div");
                cell.AddAttribute(49, "class", "flex");

                cell.OpenComponent<ButtonFlatIconBelbeno>(50);
                cell.AddAttribute(51, "Glyph", BelbenoGlyph.CopyToClipboard);
                // Creating the callback with this as receiver lets ComponentBase handle the event
                // and re-render the component afterwards.
                cell.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Clipboard.Copy(accum.TmAddr)));
                cell.AddAttribute(53, "title", L.Button_CopyTmAddrToClipboard);
                cell.CloseComponent();

                cell.OpenComponent<ButtonFlatIconBelbeno>(55);
                cell.AddAttribute(56, "Glyph", BelbenoGlyph.OpenScheme);
                // OpenScheme sends the address to CustomOpenSchemeHandler when the parent bound
                // one (HasDelegate), and only otherwise calls NavService.OpenScheme.
                cell.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenScheme(accum.TmAddr)));
                cell.AddAttribute(58, "title", L.Button_OpenScheme);
                cell.CloseComponent();

                cell.CloseElement();
            }));
            columns.CloseComponent();
        }
        #endregion


        //
        // methods
        #region

        /// <summary>
        /// Вызывает схему.
        /// </summary>
        void OpenScheme(TmAddr tmAddr)
        {
            //если задан внешний обработчик, использует его
            if (CustomOpenSchemeHandler.HasDelegate)
                CustomOpenSchemeHandler.InvokeAsync(tmAddr);

            //иначе переходит по схеме в новом окне
            else NavService.OpenScheme(tmAddr);
        }
        #endregion
    }
}
