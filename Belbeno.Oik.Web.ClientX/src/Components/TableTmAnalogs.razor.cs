/*
 * Shows a list of TmAnalog records in a sortable, resizable Telerik grid with filter menus.
 * BuildRenderTree sets up the grid and passes BuildColumns as the column fragment, which the grid
 * runs with its own builder. The columns are an optional point column, then name, value, unit and
 * flags, then an action column of five buttons. Those buttons copy the row's TmAddr, open its
 * scheme, or open its chart, events archive or report through NavService. Only the scheme button
 * can be redirected, via CustomOpenSchemeHandler.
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
    public class TableTmAnalogs :ComponentBase
    {
        //Parameters
        #region

        [Parameter, EditorRequired]
        public List<TmAnalog> Analogs { get; set; }

        /// <summary>
        /// Nullable switch for the leading point column. BuildColumns compares it with == true, so
        /// null (not set) and false both leave the column out.
        /// </summary>
        [Parameter]
        public bool? ShowTmAddrPoint { get; set; }

        /// <summary>
        /// Внешний обработчик для вызова схемы.
        /// </summary>
        [Parameter]
        public EventCallback<TmAddr> CustomOpenSchemeHandler { get; set; }
        #endregion


        //Inject
        #region
        [Inject]
        public INavService NavService { get; set; }

        /// <summary>
        /// Used by the copy button in the action column, which hands it the row's whole TmAddr.
        /// </summary>
        [Inject]
        public IClipboardService Clipboard { get; set; }
        #endregion


        //render
        #region

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            //таблица выводится только при наличии данных
            if (Analogs == null || Analogs.Count <= 0)
                return;

            // Sequence numbers stay literal constants so that Blazor's diff can match frames
            // across renders. New attributes need their own fixed, unique numbers.
            builder.OpenComponent<TelerikGrid<TmAnalog>>(0);
            builder.AddAttribute(1, "Data", Analogs);
            builder.AddAttribute(2, "Sortable", true);
            builder.AddAttribute(3, "Resizable", true);
            builder.AddAttribute(4, "FilterMode", GridFilterMode.FilterMenu);
            builder.AddAttribute(5, "Size", "sm");
            builder.AddAttribute(6, "Class", "max-w-[990px] max-h-[80svh]");
            // Casting the method group to RenderFragment defers column creation; the grid calls
            // BuildColumns with its own builder when it renders.
            builder.AddAttribute(7, "GridColumns", (RenderFragment)BuildColumns);
            builder.CloseComponent();
        }

        void BuildColumns(RenderTreeBuilder columns)
        {
            if (ShowTmAddrPoint == true)
            {
                columns.OpenComponent<GridColumn>(8);
                // Field ties the column to TmAddr for the grid's sort and filter, while the
                // template shows only the address's Point.
                columns.AddAttribute(9, "Field", "TmAddr");
                columns.AddAttribute(10, "Title", "№");
                columns.AddAttribute(11, "Width", "70px");
                // Rows arrive as object, so the template casts each back to TmAnalog. A row whose
                // address point is 12 renders 12 inside a SecondaryNumber.
                columns.AddAttribute(12, "Template", (RenderFragment<object>)(context => cell =>
                {
                    cell.OpenElement(13, "div");
                    cell.OpenComponent<SecondaryNumber>(14);
                    cell.AddAttribute(15, "ChildContent", (RenderFragment)(number =>
                        number.AddContent(16, (context as TmAnalog).TmAddr.Point)));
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
            columns.AddAttribute(28, "Field", "Unit");
            columns.AddAttribute(29, "Title", L.Common_Unit);
            columns.AddAttribute(30, "Width", "120px");
            columns.CloseComponent();

            columns.OpenComponent<GridColumn>(32);
            columns.AddAttribute(33, "Field", "Flags");
            columns.AddAttribute(34, "Title", L.Common_Flags);
            columns.AddAttribute(35, "Width", "150px");
            // CellAnalogFlags renders the row's Flags value in place of the grid's default text
            // for the field.
            columns.AddAttribute(36, "Template", (RenderFragment<object>)(context => cell =>
            {
                cell.OpenComponent<CellAnalogFlags>(37);
                cell.AddAttribute(38, "Flags", (context as TmAnalog).Flags);
                cell.CloseComponent();
            }));
            columns.CloseComponent();

            //кнопки действий
            columns.OpenComponent<GridColumn>(40);
            // With no Field, this column carries only buttons. 200px leaves room for the five
            // buttons laid out in one flex row, where the accumulator table's two buttons fit in
            // 70px.
            columns.AddAttribute(41, "Width", "200px");
            columns.AddAttribute(42, "Template", (RenderFragment<object>)(context => cell =>
            {
                // Every click lambda below captures this row's analog, so each button acts on the
                // row it was rendered in.
                var analog = context as TmAnalog;

                cell.OpenElement(43, "div");
                cell.AddAttribute(44, "class", "flex");

                cell.OpenComponent<ButtonFlatIconBelbeno>(45);
                cell.AddAttribute(46, "Glyph", BelbenoGlyph.CopyToClipboard);
                // The callback is created with this as receiver, so ComponentBase handles the
                // event and re-renders the component after the handler runs.
                cell.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Clipboard.Copy(analog.TmAddr)));
                cell.AddAttribute(48, "title", L.Button_CopyTmAddrToClipboard);
                cell.CloseComponent();

                cell.OpenComponent<ButtonFlatIconBelbeno>(50);
                cell.AddAttribute(51, "Glyph", BelbenoGlyph.OpenScheme);
                // OpenScheme routes the address to CustomOpenSchemeHandler when the parent bound
                // one (HasDelegate), and only otherwise to NavService.OpenScheme.
                cell.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenScheme(analog.TmAddr)));
                cell.AddAttribute(53, "title", L.Button_OpenScheme);
                cell.CloseComponent();

                cell.OpenComponent<ButtonFlatIconBelbeno>(55);
                cell.AddAttribute(56, "Glyph", BelbenoGlyph.OpenChart);
                // The chart, events-archive and report buttons call NavService directly, so
                // CustomOpenSchemeHandler has no effect on them.
                cell.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavService.OpenChart(analog.TmAddr)));
                cell.AddAttribute(58, "title", L.Button_OpenChart);
                cell.CloseComponent();

                cell.OpenComponent<ButtonFlatIconBelbeno>(60);
                cell.AddAttribute(61, "Glyph", BelbenoGlyph.OpenEventsArchive);
                cell.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavService.OpenEventsArchive(analog.TmAddr)));
                cell.AddAttribute(63, "title", L.Button_OpenEventsArchive);
                cell.CloseComponent();

                cell.OpenComponent<ButtonFlatIconBelbeno>(65);
                cell.AddAttribute(66, "Glyph", BelbenoGlyph.OpenReport);
                cell.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavService.OpenReport(analog.TmAddr)));
                cell.AddAttribute(68, "title", L.Button_OpenReport);
                cell.CloseComponent();

                cell.CloseElement();
            }));
            columns.CloseComponent();
        }
        #endregion


        //methods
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
