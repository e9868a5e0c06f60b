/*
 * Enumerations of document kinds and of how document tags arise.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Documents;

public enum DocumentTagType
{
	Custom,
	Auto
}

public enum DocumentType
{
	/// <summary>
	/// Undefined is the zero value, so it is the default.
	/// </summary>
	Undefined,
	Scheme,
	Svg,
	Report,
	ExcelDashboard,
	WebDashboard,
	Pdf,
	WordDashboard,
	CimScheme,
	SwitchForm
}
