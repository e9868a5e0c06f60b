/*
 * Drives a single-cell tile that turns the analog part of the alerts digest into one of three
 * alert levels, each with a matching tooltip. The base class is built with the app timers and
 * event broker and hands each digest to UpdateAlertLevel. The tile's command targets the alerts
 * document, which is narrowed to analog entries when shown.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.TmServices;
using Belbeno.Oik.Modules.Events.Interfaces;
using static Belbeno.Oik.Modules.Events.Widgets.ApsAlarms.ApsAlarmsBaseWidgetViewModel;

namespace Belbeno.Oik.Modules.Events.Widgets.ApsAlarms;

[Widget(FactoryId = FactoryIds.AlarmsWidget,
    DocumentType = typeof (IAlarmsWidget),
    FactoryName = "Активные уставки",
    GroupId = 13,
    OrderIx = 6,
    Glyph = '\uE403')]
[ViewType(typeof (AlarmsWidgetView))]
[Export(typeof (IAlarmsWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]

public class AlarmsWidgetViewModel
    : ApsAlarmsBaseWidgetViewModel
        , IAlarmsWidget
{
    private const string TooltipAlarm = "Есть активные неквитированные уставки";
    private const string TooltipWarning = "Есть активные уставки";
    private const string TooltipInactive = "Нет активных уставок";

    public override Telerik.Windows.Controls.TileType TileType => Telerik.Windows.Controls.TileType.Single;

    [ImportingConstructor]
    public AlarmsWidgetViewModel(IAppTimers appTimers, ITmEventBroker eventBroker)
        : base(appTimers, eventBroker)
    {
        // Points the tile's command at the alerts key instead of a key chosen per tile.
        OverrideCommandTargets(VarKeys.Alerts);
        Width = 40;
        Height = 40;
        ToolTip = TooltipInactive;
    }

    protected override void OnTargetDocumentShow(IDocument document)
    {
        if (document is not IAlertsDocument alerts) return;

        // Narrows the shown alerts to analog ones, the same set UpdateAlertLevel counts.
        alerts.ResetViewFilterToHasTmAnalog();
    }

    protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
    {
    }

    protected override void UpdateAlertLevel(AlertsDigest digest)
    {
        // Checked in priority order. A digest with any unacked active analog alert yields Alarm
        // even if acked ones exist too. Only acked active ones yield Warning, and none yields
        // Inactive.
        if (digest.ActiveUnacked.HasAnalog)
        {
            CurrentAlertLevel = AlertLevel.Alarm;
            ToolTip = TooltipAlarm;
        }
        else if (digest.Active.HasAnalog)
        {
            CurrentAlertLevel = AlertLevel.Warning;
            ToolTip = TooltipWarning;
        }
        else
        {
            CurrentAlertLevel = AlertLevel.Inactive;
            ToolTip = TooltipInactive;
        }
    }
}
