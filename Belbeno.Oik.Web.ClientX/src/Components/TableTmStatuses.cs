/*
 * Renders a Telerik grid of TmStatus rows with an optional point column, name, status text, flags
 * and a cell of four action buttons. BuildRenderTree configures the grid and passes BuildColumns
 * as its column content. The column templates hand each row item to the per-cell builders. Button
 * clicks send the row's TmAddr to the clipboard service, to the navigation service or, for the
 * scheme button, to a callback the caller supplies. OnRowRenderHandler tints rows where IsAps and
 * IsOn are both true.
 */
using System;
using System.Collections.Generic;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Components
{
  [Authorize]
  public class TableTmStatuses : ComponentBase
  {
    [Parameter, EditorRequired]
    public List<TmStatus> Statuses { get; set; }

    /// <summary>
    /// Nullable. Only an explicit true adds the point column; null and false both hide it.
    /// </summary>
    [Parameter]
    public bool? ShowTmAddrPoint { get; set; }

    /// <summary>
    /// When a handler is bound, it replaces NavService.OpenScheme for the scheme button (see
    /// OpenScheme).
    /// </summary>
    [Parameter]
    public EventCallback<TmAddr> CustomOpenSchemeHandler { get; set; }

    [Inject] public INavService NavService { get; set; }
    [Inject] public IClipboardService Clipboard { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      // With a null or empty list no grid is emitted at all, so callers get no header and no
      // empty-state text.
      if (Statuses == null || Statuses.Count <= 0) return;

      // Sequence numbers are fixed per source position so Blazor's diff can match nodes across
      // renders. They must not be computed or reused within one builder.
      builder.OpenComponent<TelerikGrid<TmStatus>>(0);
      builder.AddComponentParameter(1, "Data", Statuses);
      builder.AddComponentParameter(2, "Resizable", true);
      builder.AddComponentParameter(3, "Sortable", true);
      builder.AddComponentParameter(4, "FilterMode", GridFilterMode.FilterRow);
      // Wrapped in an Action so the grid can call back for each row before drawing it.
      builder.AddComponentParameter(5, "OnRowRender", new Action<GridRowRenderEventArgs>(OnRowRenderHandler));
      builder.AddComponentParameter(6, "Size", "sm");
      builder.AddComponentParameter(7, "Class", "max-w-[990px] max-h-[80svh]");
      // The cast passes BuildColumns as the grid's column fragment rather than invoking it here.
      builder.AddComponentParameter(8, "GridColumns", (RenderFragment)BuildColumns);
      builder.CloseComponent();
    }

    private void BuildColumns(RenderTreeBuilder builder)
    {
      if (ShowTmAddrPoint == true)
      {
        // This optional column uses 0–4 and the columns below use blocks of ten. Each column
        // therefore keeps the same sequence numbers whether or not this column is emitted.
        builder.OpenComponent<GridColumn>(0);
        builder.AddComponentParameter(1, "Field", "Point");
        builder.AddComponentParameter(2, "Title", "№");
        builder.AddComponentParameter(3, "Width", "70px");
        // The grid hands each row in as object, and the template casts it back to TmStatus for the
        // cell builder.
        builder.AddComponentParameter(4, "Template",
          (RenderFragment<object>)(context => cell => BuildPointCell(cell, context as TmStatus)));
        builder.CloseComponent();
      }

      builder.OpenComponent<GridColumn>(10);
      builder.AddComponentParameter(11, "Field", "Name");
      builder.AddComponentParameter(12, "Title", L.Common_Name);
      builder.AddComponentParameter(13, "Width", "300px");
      builder.CloseComponent();

      builder.OpenComponent<GridColumn>(20);
      builder.AddComponentParameter(21, "Field", "ValueToDisplay");
      builder.AddComponentParameter(22, "Title", L.Common_Status);
      builder.AddComponentParameter(23, "Width", "250px");
      builder.CloseComponent();

      builder.OpenComponent<GridColumn>(30);
      builder.AddComponentParameter(31, "Field", "Flags");
      builder.AddComponentParameter(32, "Title", L.Common_Flags);
      builder.AddComponentParameter(33, "Width", "150px");
      builder.AddComponentParameter(34, "Template",
        (RenderFragment<object>)(context => cell => BuildFlagsCell(cell, context as TmStatus)));
      builder.CloseComponent();

      // This column has no Field, so it binds no data and only hosts the action buttons.
      builder.OpenComponent<GridColumn>(40);
      builder.AddComponentParameter(41, "Width", "200px");
      builder.AddComponentParameter(42, "Template",
        (RenderFragment<object>)(context => cell => BuildButtonsCell(cell, context as TmStatus)));
      builder.CloseComponent();
    }

    private void BuildPointCell(RenderTreeBuilder builder, TmStatus status)
    {
      builder.OpenElement(0, "div");
      builder.OpenComponent<SecondaryNumber>(1);
      // Shows only the Point part of the row's address, inside a SecondaryNumber.
      builder.AddComponentParameter(2, "ChildContent",
        (RenderFragment)(content => content.AddContent(0, status.TmAddr.Point)));
      builder.CloseComponent();
      builder.CloseElement();
    }

    private void BuildFlagsCell(RenderTreeBuilder builder, TmStatus status)
    {
      builder.OpenComponent<CellStatusFlags>(0);
      builder.AddComponentParameter(1, "Flags", status.Flags);
      builder.CloseComponent();
    }

    private void BuildButtonsCell(RenderTreeBuilder builder, TmStatus status)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "flex");

      builder.OpenComponent<ButtonFlatIconBelbeno>(2);
      builder.AddComponentParameter(3, "Glyph", BelbenoGlyph.CopyToClipboard);
      // Each lambda captures this row's status, so a click acts on that row's address. Creating
      // the callback with this as receiver makes the component re-render after the handler runs.
      builder.AddComponentParameter(4, "onclick",
        EventCallback.Factory.Create<MouseEventArgs>(this, () => Clipboard.Copy(status.TmAddr)));
      builder.AddComponentParameter(5, "title", L.Button_CopyTmAddrToClipboard);
      builder.CloseComponent();

      builder.OpenComponent<ButtonFlatIconBelbeno>(6);
      builder.AddComponentParameter(7, "Glyph", BelbenoGlyph.OpenScheme);
      builder.AddComponentParameter(8, "onclick",
        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenScheme(status.TmAddr)));
      builder.AddComponentParameter(9, "title", L.Button_OpenScheme);
      builder.CloseComponent();

      builder.OpenComponent<ButtonFlatIconBelbeno>(10);
      builder.AddComponentParameter(11, "Glyph", BelbenoGlyph.OpenEventsArchive);
      builder.AddComponentParameter(12, "onclick",
        EventCallback.Factory.Create<MouseEventArgs>(this, () => NavService.OpenEventsArchive(status.TmAddr)));
      builder.AddComponentParameter(13, "title", L.Button_OpenEventsArchive);
      builder.CloseComponent();

      builder.OpenComponent<ButtonFlatIconBelbeno>(14);
      builder.AddComponentParameter(15, "Glyph", BelbenoGlyph.OpenReport);
      builder.AddComponentParameter(16, "onclick",
        EventCallback.Factory.Create<MouseEventArgs>(this, () => NavService.OpenReport(status.TmAddr)));
      builder.AddComponentParameter(17, "title", L.Button_OpenReport);
      builder.CloseComponent();

      builder.CloseElement();
    }

    private void OpenScheme(TmAddr tmAddr)
    {
      // Either the bound callback or NavService handles the request, never both; the early return
      // skips the default navigation.
      if (CustomOpenSchemeHandler.HasDelegate)
      {
        CustomOpenSchemeHandler.InvokeAsync(tmAddr);
        return;
      }

      NavService.OpenScheme(tmAddr);
    }

    private void OnRowRenderHandler(GridRowRenderEventArgs args)
    {
      // A row gets a class only if it is a TmStatus with IsAps and IsOn both true. The class is
      // TmUtil's importance class with " !bg-opacity-30" appended, so a returned "c" becomes "c
      // !bg-opacity-30". All other rows keep the grid's default styling.
      if (args.Item is TmStatus tm && tm.IsAps && tm.IsOn)
        args.Class = TmUtil.GetTmImportanceClass(tm.Importance) + " !bg-opacity-30";
    }
  }
}
