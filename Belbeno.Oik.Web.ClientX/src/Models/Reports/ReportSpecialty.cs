/*
 * Single special trait of a report; None is the zero default.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Reports;

public enum ReportSpecialty
{
	None,
	HasSingleParameter,
	HasMultipleParameters,
	FromEvents,
	FromAlerts,
	FromStatuses,
	FromAnalogs,
	FromPlacards,
	FromSwitchForm,
	FromFrequencyContol,
	HasUserActionsCategories
}
