/*
 * Defines four tile variants of the latest-alerts widget that differ only in grid span, pixel size
 * and how many recent alerts they show. Each is exported through MEF as a non-shared part, so
 * every import gets a fresh instance. All four share GroupId 13 and the same glyph, and take
 * OrderIx 1 to 4.
 */
using System.ComponentModel.Composition;
using AppBaseNs;
using AppBaseNs.Interfaces;
using Telerik.Windows.Controls;
using Belbeno.Oik.Modules.Events.Interfaces;

namespace Belbeno.Oik.Modules.Events.Widgets.AlertsLatest;

[Widget(
	FactoryId = FactoryIds.AlertsLatest6X1Widget,
	DocumentType = typeof(IAlertsLatest6X1Widget),
	FactoryName = "Последние 6х1",
	GroupId = 13,
	OrderIx = 1,
	Glyph = '\xE024')]
[ViewType(typeof(AlertsLatest6X1WidgetView))]
[Export(typeof(IAlertsLatest6X1Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class AlertsLatest6X1WidgetViewModel : AlertsLatestBaseWidgetViewModel, IAlertsLatest6X1Widget
{
	/// <summary>
	/// Number of most recent alerts shown; the one-row tiles show 3, the two-row tiles show 5.
	/// </summary>
	protected override int ItemsToDisplayCount => 3;

	/// <summary>
	/// The constructor is parameterless, so MEF creates the instance without importing anything
	/// into it.
	/// </summary>
	[System.ComponentModel.Composition.ImportingConstructor]
	public AlertsLatest6X1WidgetViewModel()
	{
		// Size follows the grid span: 40 units per column and row, so 6 columns by 1 row gives 240
		// by 40.
		Width = 240;
		Height = 40;
		ColSpan = 6;
	}
}

/// <summary>
/// Same group and glyph as the 6x1 tile, with OrderIx 2 following its 1.
/// </summary>
[Widget(
	FactoryId = FactoryIds.AlertsLatest6X2Widget,
	DocumentType = typeof(IAlertsLatest6X2Widget),
	FactoryName = "Последние 6х2",
	GroupId = 13,
	OrderIx = 2,
	Glyph = '\xE024')]
[ViewType(typeof(AlertsLatest6X2WidgetView))]
[Export(typeof(IAlertsLatest6X2Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class AlertsLatest6X2WidgetViewModel : AlertsLatestBaseWidgetViewModel, IAlertsLatest6X2Widget
{
	/// <summary>
	/// Only this count and the size values differ from the 6x1 class.
	/// </summary>
	protected override int ItemsToDisplayCount => 5;

	[System.ComponentModel.Composition.ImportingConstructor]
	public AlertsLatest6X2WidgetViewModel()
	{
		Width = 240;
		// Two rows at 40 each give 80, so this height must stay in step with RowSpan 2 below.
		Height = 80;
		ColSpan = 6;
		// RowSpan should equal Height divided by 40; changing one without the other breaks the
		// size rule described for the 6x1 tile.
		RowSpan = 2;
	}
}

/// <summary>
/// The 8-column variants keep the group and glyph and take OrderIx 3 and 4, after the 6-column
/// tiles.
/// </summary>
[Widget(
	FactoryId = FactoryIds.AlertsLatest8X1Widget,
	DocumentType = typeof(IAlertsLatest8X1Widget),
	FactoryName = "Последние 8х1",
	GroupId = 13,
	OrderIx = 3,
	Glyph = '\xE024')]
[ViewType(typeof(AlertsLatest8X1WidgetView))]
[Export(typeof(IAlertsLatest8X1Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class AlertsLatest8X1WidgetViewModel : AlertsLatestBaseWidgetViewModel, IAlertsLatest8X1Widget
{
	/// <summary>
	/// The extra width does not raise the count, so the 8x1 tile shows the same three alerts as the
	/// 6x1.
	/// </summary>
	protected override int ItemsToDisplayCount => 3;

	[System.ComponentModel.Composition.ImportingConstructor]
	public AlertsLatest8X1WidgetViewModel()
	{
		// Eight columns at 40 each gives a width of 320.
		Width = 320;
		Height = 40;
		ColSpan = 8;
	}
}

[Widget(
	FactoryId = FactoryIds.AlertsLatest8X2Widget,
	DocumentType = typeof(IAlertsLatest8X2Widget),
	FactoryName = "Последние 8х2",
	GroupId = 13,
	OrderIx = 4,
	Glyph = '\xE024')]
[ViewType(typeof(AlertsLatest8X2WidgetView))]
[Export(typeof(IAlertsLatest8X2Widget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class AlertsLatest8X2WidgetViewModel : AlertsLatestBaseWidgetViewModel, IAlertsLatest8X2Widget
{
	/// <summary>
	/// Five, the same as the 6x2 tile, since only the width differs.
	/// </summary>
	protected override int ItemsToDisplayCount => 5;

	[System.ComponentModel.Composition.ImportingConstructor]
	public AlertsLatest8X2WidgetViewModel()
	{
		// 320 by 80 means eight columns and two rows at 40 units each.
		Width = 320;
		Height = 80;
		ColSpan = 8;
		RowSpan = 2;
	}
}
