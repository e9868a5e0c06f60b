/*
 * Registers four latest-events tiles that share all behavior from the base class and differ only
 * in size, event count, and the view and interface each exports. NonShared creation gives every
 * placement its own instance, so each tile keeps its own monitor key and subscription. Sizes keep
 * 40 per grid cell: 6 columns give width 240, 8 give 320, and a second row gives height 80.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Events.Interfaces;

namespace Belbeno.Oik.Modules.Events.Widgets.EventsLatest;

[Widget(FactoryId = FactoryIds.EventsLatest6X1Widget,
    DocumentType = typeof (IEventsLatest6X1Widget),
    FactoryName = "Последние 6х1",
    GroupId = 14,
    OrderIx = 1,
    Glyph = '\uE024')]
[ViewType(typeof (EventsLatest6X1WidgetView))]
[Export(typeof (IEventsLatest6X1Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class EventsLatest6X1WidgetViewModel
    : EventsLatestBaseWidgetViewModel, IEventsLatest6X1Widget
{
    /// <summary>
    /// This one-row tile shows up to 3 events.
    /// </summary>
    protected override int EventsToDisplayCount => 3;

    [ImportingConstructor]
    public EventsLatest6X1WidgetViewModel()
    {
        Width = 240;
        Height = 40;
        // ColSpan counts grid cells: 6 × 40 gives the width set above.
        ColSpan = 6;
    }
}

[Widget(FactoryId = FactoryIds.EventsLatest6X2Widget,
    DocumentType = typeof (IEventsLatest6X2Widget),
    FactoryName = "Последние 6х2",
    GroupId = 14,
    OrderIx = 2,
    Glyph = '\uE024')]
[ViewType(typeof (EventsLatest6X2WidgetView))]
[Export(typeof (IEventsLatest6X2Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class EventsLatest6X2WidgetViewModel
    : EventsLatestBaseWidgetViewModel, IEventsLatest6X2Widget
{
    /// <summary>
    /// This two-row tile shows up to 5 events; RowSpan 2 matches the doubled height.
    /// </summary>
    protected override int EventsToDisplayCount => 5;

    [ImportingConstructor]
    public EventsLatest6X2WidgetViewModel()
    {
        Width = 240;
        Height = 80;
        ColSpan = 6;
        RowSpan = 2;
    }
}

[Widget(FactoryId = FactoryIds.EventsLatest8X1Widget,
    DocumentType = typeof (IEventsLatest8X1Widget),
    FactoryName = "Последние 8х1",
    GroupId = 14,
    OrderIx = 3,
    Glyph = '\uE024')]
[ViewType(typeof (EventsLatest8X1WidgetView))]
[Export(typeof (IEventsLatest8X1Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class EventsLatest8X1WidgetViewModel
    : EventsLatestBaseWidgetViewModel, IEventsLatest8X1Widget
{
    /// <summary>
    /// Same count as the 6x1 tile; only the width differs.
    /// </summary>
    protected override int EventsToDisplayCount => 3;

    [ImportingConstructor]
    public EventsLatest8X1WidgetViewModel()
    {
        Width = 320;
        Height = 40;
        ColSpan = 8;
    }
}

[Widget(FactoryId = FactoryIds.EventsLatest8X2Widget,
    DocumentType = typeof (IEventsLatest8X2Widget),
    FactoryName = "Последние 8х2",
    GroupId = 14,
    OrderIx = 4,
    Glyph = '\uE024')]
[ViewType(typeof (EventsLatest8X2WidgetView))]
[Export(typeof (IEventsLatest8X2Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class EventsLatest8X2WidgetViewModel
    : EventsLatestBaseWidgetViewModel, IEventsLatest8X2Widget
{
    /// <summary>
    /// Same count and height as the 6x2 tile, wider by two columns.
    /// </summary>
    protected override int EventsToDisplayCount => 5;

    [ImportingConstructor]
    public EventsLatest8X2WidgetViewModel()
    {
        Width = 320;
        Height = 80;
        ColSpan = 8;
        RowSpan = 2;
    }
}
