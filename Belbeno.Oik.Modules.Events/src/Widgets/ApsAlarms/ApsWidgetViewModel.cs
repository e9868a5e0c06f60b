/*
 * Single 40-by-40 tile over the second alerts digest that reports state from the digest's
 * ActiveUnacked and Active parts. It sets the level and tooltip from their HasStatus values. When
 * it opens an alerts document, it calls that document's ResetViewFilterToHasTmStatus.
 */
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.TmServices;
using Telerik.Windows.Controls;
using AppBaseNs;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Events.Interfaces;

namespace Belbeno.Oik.Modules.Events.Widgets.ApsAlarms;

[Widget(
	FactoryId = FactoryIds.ApsWidget,
	DocumentType = typeof(IApsWidget),
	FactoryName = "Активные АПС",
	GroupId = 13,
	OrderIx = 5,
	Glyph = '\xE403')]
[ViewType(typeof(ApsWidgetView))]
[Export(typeof(IApsWidget))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class ApsWidgetViewModel : ApsAlarmsBaseWidgetViewModel, IApsWidget
{
	private const string TooltipAlarm = "Есть активные неквитированные АПС";

	private const string TooltipWarning = "Есть активные АПС";

	private const string TooltipInactive = "Нет активных АПС";

	public override TileType TileType => TileType.Single;

	#region ctor

	[System.ComponentModel.Composition.ImportingConstructor]
	public ApsWidgetViewModel(IAppTimers appTimers, ITmEventBroker eventBroker)
		: base(appTimers, eventBroker)
	{
		OverrideCommandTargets(VarKeys.Alerts);
		Width = Height = 40;
		// The inactive tooltip is shown until the first digest is evaluated on activation.
		ToolTip = TooltipInactive;
	}

	#endregion

	#region overriden

	protected override void OnTargetDocumentShow(IDocument document)
	{
		// Documents that are not IAlertsDocument are left untouched.
		if (document is not IAlertsDocument d) return;
		d.ResetViewFilterToHasTmStatus();
	}

	/// <summary>
	/// The empty body replaces the base implementation, so this widget adds nothing in this step.
	/// </summary>
	protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
	{

	}

	protected override void UpdateAlertLevel(AlertsDigest digest)
	{
		// ActiveUnacked is tested first, so an unacknowledged entry gives Alarm even though Active
		// would also report status.
		if (digest.ActiveUnacked.HasStatus)
		{
			CurrentAlertLevel = AlertLevel.Alarm;
			ToolTip = TooltipAlarm;
		}
		else if (digest.Active.HasStatus)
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

	#endregion
}
