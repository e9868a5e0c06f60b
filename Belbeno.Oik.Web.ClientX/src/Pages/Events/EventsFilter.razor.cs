/*
 * Builds the filter panel for the events archive page by hand, writing the render tree directly
 * instead of using Razor markup. Every control reads from the shared Config object and writes
 * straight back into it, so the panel holds no filter state of its own. The parent learns of
 * changes only when Apply calls OnApplyFilterCallback, or when the equipment edit button calls
 * OnShowEquipmentFilterCallback. The four private helpers each wrap a single child component in a
 * region, so the same helper can be reused at many points without sequence-number clashes.
 */
using System.Linq.Expressions;
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Events;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Events;

[Authorize]
public class EventsFilter : ComponentBase
{
  /// <summary>
  /// Shared mutable filter state, read and written on every render and click; the parent must
  /// supply it before the first render, because nothing here checks it for null.
  /// </summary>
  [Parameter] [EditorRequired] public EventsFilterConfig Config { get; set; } = null!;
  [Parameter] [EditorRequired] public EventCallback OnApplyFilterCallback { get; set; }
  [Parameter] [EditorRequired] public EventCallback OnShowEquipmentFilterCallback { get; set; }
  [Inject] private IInfrastructure Infrastructure { get; set; } = null!;
  /// <summary>
  /// Re-read and re-sorted by OrderIx on every enumeration, so the note-tag checkboxes follow
  /// whatever the infrastructure holds at render time.
  /// </summary>
  private IEnumerable<EventTag> Tags => Infrastructure.EventTags.Values.OrderBy(t => t.OrderIx);

  /// <summary>
  /// With source All, both this and ShowEvents are true, so the user-action and event sections
  /// render side by side; with UserActions only the event types and status classes are hidden.
  /// </summary>
  private bool ShowUserActions => Config.SelectedEventsSource is TmEventSource.All or TmEventSource.UserActions;

  private bool ShowEvents => Config.SelectedEventsSource is TmEventSource.All or TmEventSource.EventsArchive;

  private string EquipmentFilterText => Config.HasEquipmentFilter
    ? L.EventsArchive__Filter_EquipmentFilterSet
    : L.EventsArchive__Filter_EquipmentFilterNotSet;

  /// <summary>
  /// Only notifies the parent; applying Config to a query is left to whoever handles the callback.
  /// </summary>
  private async Task ApplyFilter()
  {
    await OnApplyFilterCallback.InvokeAsync();
  }

  /// <summary>
  /// Sequence numbers are fixed literals so Blazor can diff renders; the gaps after each helper
  /// call leave room because each helper opens its own region with an internal numbering.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "mb-2");
    AddHeadline(builder, 2, "mb-1", L.EventsArchive__Filter_DateAndSource);
    builder.OpenElement(7, "div");
    builder.AddAttribute(8, "class", "flex flex-wrap mb-1");
    // Each preset button mutates Config directly; the EventCallback created with this as receiver
    // re-renders the panel so the pickers show the new range.
    AddFlatButton(builder, 9, Config.SetFilterCurrentHour, "mr-2 text-xs", L.EventsArchive__Filter_CurrentHour);
    AddFlatButton(builder, 15, Config.SetFilterPreviousHour, "mr-2 text-xs", L.EventsArchive__Filter_PreviousHour);
    AddFlatButton(builder, 21, Config.SetFilterToday, "mr-2 text-xs", L.EventsArchive__Filter_Today);
    AddFlatButton(builder, 27, Config.SetFilterYesterday, "mr-2 text-xs", L.EventsArchive__Filter_Yesterday);
    builder.CloseElement();
    builder.OpenElement(33, "div");
    builder.AddAttribute(34, "class", "flex flex-wrap");
    builder.OpenElement(35, "div");
    builder.AddAttribute(36, "class", "mb-4 mr-4");
    // Value, setter and expression together do by hand what bind-Value would do in Razor; the
    // expression lets the picker identify the bound field.
    AddDateTimePicker(builder, 37, Config.StartTime, value => Config.StartTime = value, () => Config.StartTime);
    builder.CloseElement();
    builder.OpenElement(44, "div");
    builder.AddAttribute(45, "class", "mb-4 mr-4");
    AddDateTimePicker(builder, 46, Config.EndTime, value => Config.EndTime = value, () => Config.EndTime);
    builder.CloseElement();
    builder.OpenElement(53, "div");
    builder.AddAttribute(54, "class", "mb-4");
    // The dropdown is typed by the view model and the enum, and ValueField and TextField name its
    // Value and Title properties.
    builder.OpenComponent<TelerikDropDownList<EventsFilterConfig.EventSourceViewModel, TmEventSource>>(55);
    builder.AddComponentParameter(56, "Data", Config.EventSourceViewModels);
    builder.AddComponentParameter(57, "Width", "200px");
    builder.AddComponentParameter(58, "ValueField", "Value");
    builder.AddComponentParameter(59, "TextField", "Title");
    // Filterable is off, so the list shows all sources without a search box.
    builder.AddComponentParameter(60, "Filterable", false);
    builder.AddComponentParameter(61, "Value", Config.SelectedEventsSource);
    // Writing SelectedEventsSource here changes ShowEvents and ShowUserActions on the re-render,
    // which shows or hides the sections below.
    builder.AddComponentParameter(62, "ValueChanged",
      EventCallback.Factory.Create<TmEventSource>(this, value => Config.SelectedEventsSource = value));
    builder.AddComponentParameter(63, "ValueExpression",
      (Expression<Func<TmEventSource>>)(() => Config.SelectedEventsSource));
    builder.CloseComponent();
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();

    builder.OpenElement(65, "div");
    builder.AddAttribute(66, "class", "flex flex-wrap");
    // Event types and status classes are both gated on ShowEvents, so they disappear together when
    // only user actions are chosen.
    if (ShowEvents)
    {
      builder.OpenElement(67, "div");
      builder.AddAttribute(68, "class", "mr-4 mb-4");
      AddHeadline(builder, 69, "mb-2", L.EventsArchive__Filter_EventTypes);
      AddFlatButton(builder, 74, Config.SelectAllTypes, "mb-2 mr-1 text-xs", L.EventsArchive__Filter_SelectAll);
      AddFlatButton(builder, 80, Config.ClearAllTypes, "mb-2 text-xs", L.EventsArchive__Filter_DeselectAll);
      builder.OpenElement(86, "div");
      builder.AddAttribute(87, "class", "mb-2");
      // The type-specific toggle lambda works per row because each C# foreach iteration gets a
      // fresh variable.
      foreach (var type in Config.TypesToShow)
      {
        builder.OpenElement(88, "div");
        // Types is a flags value tested bitwise: with Types holding bits 0b0101 and type 0b0100,
        // the AND gives 0b0100, which is above zero, so the box is checked.
        AddCheckbox(builder, 89, (Config.Types & type) > 0, () => Config.ToggleType(type),
          b => b.AddContent(0, type.ToDisplayName()));
        builder.CloseElement();
      }
      builder.CloseElement();
      builder.CloseElement();
    }
    if (ShowUserActions)
    {
      builder.OpenElement(94, "div");
      builder.AddAttribute(95, "class", "mr-4 mb-4");
      AddHeadline(builder, 96, "mb-2", L.EventsArchive__Filter_UserActions);
      AddFlatButton(builder, 101, Config.SelectAllUserActionsCategories, "mb-2 mr-1 text-xs", L.EventsArchive__Filter_SelectAll);
      AddFlatButton(builder, 107, Config.ClearAllUserActionCategories, "mb-2 text-xs", L.EventsArchive__Filter_DeselectAll);
      builder.OpenElement(113, "div");
      builder.AddAttribute(114, "class", "mb-2");
      // Unlike types, categories are tracked as a list, so membership is checked with Contains
      // rather than a bit mask.
      foreach (var category in Config.UserActionsToShow)
      {
        builder.OpenElement(115, "div");
        AddCheckbox(builder, 116, Config.UserActionCategoriesList.Contains(category),
          () => Config.ToggleUserActionCategory(category),
          b => b.AddContent(0, category.ToDisplayName()));
        builder.CloseElement();
      }
      builder.CloseElement();
      builder.CloseElement();
    }
    builder.OpenElement(121, "div");
    builder.AddAttribute(122, "class", "mr-4 mb-4");
    AddHeadline(builder, 123, "mb-2", L.EventsArchive__Filter_Importances);
    // An empty flex-1 div is placed between the headline and the buttons; the importance block is
    // rendered whatever the source.
    builder.AddMarkupContent(127, "<div class=\"flex-1\"></div>");
    AddFlatButton(builder, 128, Config.SelectAllImportances, "mb-2 text-xs", L.EventsArchive__Filter_SelectAll);
    AddFlatButton(builder, 134, Config.ClearAllImportances, "mb-2 ml-1 text-xs", L.EventsArchive__Filter_DeselectAll);
    builder.OpenElement(140, "div");
    builder.AddAttribute(141, "class", "mb-2");
    foreach (var imp in Config.ImportancesToShow)
    {
      builder.OpenElement(142, "div");
      // Importances use the same bitwise test as types, and ToggleImportance flips the bit for
      // this importance.
      AddCheckbox(builder, 143, (Config.Importances & imp) > 0, () => Config.ToggleImportance(imp),
        b => b.AddContent(0, imp.ToDisplayName()));
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.CloseElement();
    if (ShowEvents)
    {
      builder.OpenElement(148, "div");
      builder.AddAttribute(149, "class", "mb-4");
      AddHeadline(builder, 150, "mb-2", L.EventsArchive__Filter_StatusClasses);
      AddFlatButton(builder, 155, Config.SelectAllClasses, "mb-2 mr-1 text-xs", L.EventsArchive__Filter_SelectAll);
      AddFlatButton(builder, 161, Config.ClearAllClasses, "mb-2 text-xs", L.EventsArchive__Filter_DeselectAll);
      builder.OpenElement(167, "div");
      builder.AddAttribute(168, "class", "mb-2");
      foreach (var statusClass in Config.StatusClassesToShow)
      {
        builder.OpenElement(169, "div");
        // Status classes are matched and toggled by Id, while their Name serves only as the label.
        AddCheckbox(builder, 170, Config.StatusClassIdList.Contains(statusClass.Id),
          () => Config.ToggleStatusClass(statusClass.Id),
          b => b.AddContent(0, statusClass.Name));
        builder.CloseElement();
      }
      builder.CloseElement();
      builder.CloseElement();
    }
    builder.CloseElement();

    builder.OpenElement(176, "div");
    builder.AddAttribute(177, "class", "flex flex-wrap");
    builder.OpenElement(178, "div");
    builder.AddAttribute(179, "class", "flex flex-col mr-8 mb-6");
    AddHeadline(builder, 180, "mb-1", L.EventsArchive__Filter_Equipment);
    builder.OpenElement(185, "div");
    builder.AddAttribute(186, "class", "flex items-center justify-between w-[270px]");
    builder.OpenElement(187, "span");
    // The underline class is added only when an equipment filter exists, next to the set or
    // not-set text from EquipmentFilterText.
    builder.AddAttribute(188, "class", "mr-2 text-sm " + (Config.HasEquipmentFilter ? "underline" : ""));
    builder.AddContent(189, EquipmentFilterText);
    builder.CloseElement();
    builder.OpenComponent<ButtonIconBelbeno>(191);
    builder.AddComponentParameter(192, "Glyph", BelbenoGlyph.EditContent);
    // The parent callback is wrapped as a MouseEventArgs handler, so the icon button can invoke it
    // without the panel adding any logic.
    builder.AddComponentParameter(193, "onclick",
      EventCallback.Factory.Create<MouseEventArgs>(this, OnShowEquipmentFilterCallback));
    builder.CloseComponent();
    builder.CloseElement();
    builder.CloseElement();
    builder.OpenElement(195, "div");
    builder.AddAttribute(196, "class", "flex flex-col flex-grow mb-6");
    AddHeadline(builder, 197, "mb-1", L.EventsArchive__Filter_TagAddr);
    builder.OpenComponent<Input>(202);
    builder.AddComponentParameter(203, "class", "w-full");
    builder.AddComponentParameter(204, "placeholder", L.EventsArchive__Filter_TagAddrHint);
    // Free-text address list stored as typed; any parsing or validation happens outside this
    // component.
    builder.AddComponentParameter(205, "value", Config.TmAddrList);
    builder.AddComponentParameter(206, "valueChanged",
      EventCallback.Factory.Create<string>(this, value => Config.TmAddrList = value));
    builder.CloseComponent();
    builder.CloseElement();
    builder.CloseElement();

    builder.OpenElement(208, "div");
    AddHeadline(builder, 209, "mb-1", L.EventsArchive__Filter_Notes);
    builder.OpenElement(214, "div");
    builder.AddAttribute(215, "class", "flex flex-wrap mb-6");
    builder.OpenElement(216, "div");
    builder.AddAttribute(217, "class", "mr-8");
    builder.OpenElement(218, "div");
    // The note-comment and note-time boxes call the config toggles directly, with no per-item
    // argument.
    AddCheckbox(builder, 219, Config.HasNoteComment, Config.ToggleNoteCommentFilter,
      b => b.AddContent(0, L.EventsArchive__Filter_HasNoteComment));
    builder.CloseElement();
    builder.OpenElement(225, "div");
    AddCheckbox(builder, 226, Config.HasNoteTime, Config.ToggleNoteTimeFilter,
      b => b.AddContent(0, L.EventsArchive__Filter_HasNoteTime));
    builder.CloseElement();
    builder.CloseElement();
    builder.OpenElement(232, "div");
    builder.AddAttribute(233, "class", "mb-6");
    foreach (var tag in Tags)
    {
      builder.OpenElement(234, "div");
      // One checkbox per event tag, in OrderIx order, labelled with the localized prefix, a space
      // and the tag name as three separate content frames.
      AddCheckbox(builder, 235, Config.NoteTagIds.Contains(tag.Id), () => Config.ToggleNoteTagId(tag.Id), b =>
      {
        b.AddContent(0, L.EventsArchive__Filter_HasNoteTag);
        b.AddContent(1, " ");
        b.AddContent(2, tag.Name);
      });
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();

    builder.OpenElement(243, "div");
    builder.AddAttribute(244, "class", "mb-6");
    AddHeadline(builder, 245, "mb-1", L.EventsArchive__Filter_Extra);
    // Single extra flag, toggled in place like the note filters.
    AddCheckbox(builder, 250, Config.ExcludeFromReserve, Config.ToggleExcludeFromReserve,
      b => b.AddContent(0, L.EventsArchive__Filter_ExcludeResChannelEvents));
    builder.CloseElement();

    builder.OpenElement(256, "div");
    builder.AddAttribute(257, "class", "flex flex-wrap");
    builder.OpenComponent<ButtonPrimary>(258);
    builder.AddComponentParameter(259, "class", "mr-4 mb-2");
    builder.AddComponentParameter(260, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilter));
    builder.AddAttribute(261, "ChildContent", (RenderFragment)(b => b.AddContent(0, L.EventsArchive__Filter_ApplyFilter)));
    builder.CloseComponent();
    builder.OpenComponent<ButtonOutline>(264);
    builder.AddComponentParameter(265, "class", "mr-4 mb-2");
    // Clear only resets Config and re-renders this panel; it does not invoke
    // OnApplyFilterCallback, so results refresh only after the next Apply.
    builder.AddComponentParameter(266, "onclick",
      EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Config.ClearConfig)));
    builder.AddAttribute(267, "ChildContent", (RenderFragment)(b => b.AddContent(0, L.Button_ClearFilter)));
    builder.CloseComponent();
    builder.CloseElement();
  }

  /// <summary>
  /// Static because it creates no callbacks; the region means its internal sequences 0 to 2 cannot
  /// collide with the caller's numbers.
  /// </summary>
  private static void AddHeadline(RenderTreeBuilder builder, int sequence, string cssClass, string text)
  {
    builder.OpenRegion(sequence);
    builder.OpenComponent<Headline>(0);
    builder.AddComponentParameter(1, "class", cssClass);
    builder.AddAttribute(2, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
    builder.CloseComponent();
    builder.CloseRegion();
  }

  /// <summary>
  /// Not static because EventCallback.Factory.Create needs this as receiver, so a click re-renders
  /// the panel after onClick mutates Config.
  /// </summary>
  private void AddFlatButton(RenderTreeBuilder builder, int sequence, Action onClick, string cssClass, string text)
  {
    builder.OpenRegion(sequence);
    builder.OpenComponent<ButtonFlat>(0);
    builder.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
    builder.AddComponentParameter(2, "class", cssClass);
    builder.AddAttribute(3, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
    builder.CloseComponent();
    builder.CloseRegion();
  }

  /// <summary>
  /// Checked state is computed by the caller for each render, so the box reflects Config rather
  /// than keeping state of its own.
  /// </summary>
  private static void AddCheckbox(RenderTreeBuilder builder,
                                  int               sequence,
                                  bool              isChecked,
                                  Action            onChange,
                                  RenderFragment    content)
  {
    builder.OpenRegion(sequence);
    builder.OpenComponent<CheckboxWithLabel>(0);
    builder.AddComponentParameter(1, "checked", isChecked);
    // The change arguments are discarded; the handler only flips state through the toggle, which
    // assumes each change event means one flip.
    builder.AddComponentParameter(2, "OnChange", new Action<ChangeEventArgs>(_ => onChange()));
    builder.AddAttribute(3, "ChildContent", content);
    builder.CloseComponent();
    builder.CloseRegion();
  }

  /// <summary>
  /// Instance method for the same receiver reason as AddFlatButton, so choosing a date re-renders
  /// the panel.
  /// </summary>
  private void AddDateTimePicker(RenderTreeBuilder              builder,
                                 int                            sequence,
                                 DateTime?                      value,
                                 Action<DateTime?>              setValue,
                                 Expression<Func<DateTime?>>    valueExpression)
  {
    builder.OpenRegion(sequence);
    builder.OpenComponent<TelerikDateTimePicker<DateTime?>>(0);
    builder.AddComponentParameter(1, "Width", "200px");
    // The display pattern is day.month.year with a 24-hour clock and seconds, so 14:05:09 on 3
    // March shows as 03.03.yyyy 14:05:09.
    builder.AddComponentParameter(2, "Format", "dd.MM.yyyy HH:mm:ss");
    builder.AddComponentParameter(3, "Value", value);
    // A null value passes through unchanged, so clearing the picker leaves the start or end time
    // unset in Config.
    builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, setValue));
    builder.AddComponentParameter(5, "ValueExpression", valueExpression);
    builder.CloseComponent();
    builder.CloseRegion();
  }
}
