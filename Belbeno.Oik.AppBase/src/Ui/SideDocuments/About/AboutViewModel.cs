/*
 * Supplies the About popup with display strings built from the injected infrastructure: the build
 * version, the build date and time, and a stage label. The stage label is computed once in the
 * constructor. Version and date are read from the infrastructure on each property get.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace AppBaseNs.Ui.SideDocuments.About
{
    [PopupDocument(FactoryId = "About", FactoryName = "О программе",
        DocumentType = typeof(IAboutDocument))]
    [Export(typeof(IAboutDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class AboutViewModel : Document, IAboutDocument
    {
        private readonly IInfrastructure _infr;

        public string UrlSupport => "https://vendor.example/support/";

        public string AppBuildVersion => _infr.AppBuildVersion.ToString();

        /// <summary>
        /// The format gives day.month.year hours:minutes with two-digit fields and a 24-hour clock.
        /// </summary>
        public string AppBuildDateTime => $@"{_infr.AppBuildDateTime:dd.MM.yyyy HH:mm}";

        public string AppStageString { get; }

        [ImportingConstructor]
        public AboutViewModel(IInfrastructure infr)
        {
            _infr = infr;
            // Dev, Dummy, Alpha and Beta each map to a label that starts with a space. Any other
            // stage gets an empty label, so the suffix below stands alone.
            switch (_infr.AppStage)
            {
                case AppStage.Dev:
                    AppStageString = " Разработка";
                    break;
                case AppStage.Dummy:
                    AppStageString = " Отладка";
                    break;
                case AppStage.Alpha:
                    AppStageString = " Альфа";
                    break;
                case AppStage.Beta:
                    AppStageString = " Бета";
                    break;
                default:
                    AppStageString = "";
                    break;
            }
            // The suffix is appended in every case. Beta yields " Бета (LINUX)", and an unlisted
            // stage yields " (LINUX)".
            AppStageString += " (LINUX)";
        }
    }
}
