/*
 * Exposes build details for the popup about-document: the version, the build time as
 * day.month.year in 24-hour form, and a stage label fixed once at construction.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace AppBaseNs.Ui.SideDocuments.About;

[PopupDocument(FactoryId = "About", DocumentType = typeof(IAboutDocument), FactoryName = "О программе")]
[Export(typeof(IAboutDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class AboutDocumentViewModel : Document, IAboutDocument
{
	[ImportingConstructor]
	public AboutDocumentViewModel(IInfrastructure infr)
	{
		_infr = infr;

		// Known stages map to labels that begin with a space so they can be appended to other
		// text; any other stage yields an empty label.
		AppStageString = _infr.AppStage switch
		{
			AppStage.Dev => " Разработка",
			AppStage.Alpha => " Альфа",
			AppStage.Beta => " Бета",
			_ => ""
		};
	}

	private readonly IInfrastructure _infr;

	public string UrlSupport => "https://vendor.example/support/";
	public string AppBuildVersion => _infr.AppBuildVersion.ToString();
	public string AppBuildDateTime => _infr.AppBuildDateTime.ToString("dd.MM.yyyy HH:mm");
	public string AppStageString { get; }
}
