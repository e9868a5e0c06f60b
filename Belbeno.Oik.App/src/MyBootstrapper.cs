using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using AppNs.CaliburnExtensions;
using AppNs.TelerikExtensions;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Documents.Report;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Helpers;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using Belbeno.Oik.Modules.Chart.Interfaces;
using Belbeno.Oik.Modules.Dummy.Interfaces;
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Cim.Interfaces;
using Telerik.ReportViewer.Wpf;
using Telerik.Windows.Controls;
using Tin.Core;

namespace AppNs {
    /// <summary>
    /// Sets up the process-wide runtime, names the assemblies to scan, and supplies
    /// MyInfrastructure as the application infrastructure.
    /// </summary>
    internal class MyBootstrapper : Bootstrapper {

        #region Overriden members

        protected override void ConfigureRuntime() {
            // Registering the code-page provider makes legacy encodings such as Windows-1251
            // available, which .NET Core and later do not include by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Tms.InitNativeLibrary(true, true);
            // With this off, Caliburn.Micro applies name-based binding conventions only to views
            // that opt in explicitly.
            ViewModelBinder.ApplyConventionsByDefault = false;
            MyTelerikStyle.Install();
            TelerikConventions.Install();
            EventKeyBinding.Install();
            FontUtil.Initialize();
            LocalizationManager.Manager = new MyLocalizationManager();
            ReportTextResources.Resources = new MyTextResources();
            MyTelerikReportingFactory.Register();
            // The global settings above are installed before the base configuration runs, so they
            // are already in effect when it starts.
            base.ConfigureRuntime();
        }

        /// <summary>
        /// Each assembly is named through a type defined in it, so the list still finds the right
        /// assembly if that type keeps its home.
        /// </summary>
        protected override IEnumerable<Assembly> SelectAssemblies2() {
            yield return typeof(IInfrastructure).Assembly; //AppBase
            yield return typeof(ModelBase).Assembly; //Tin.Core
            yield return typeof(ISchemeDocument).Assembly;
            yield return typeof(IEventsMonitorDocument).Assembly;
            yield return typeof(ITime2X1Widget).Assembly;
            yield return typeof(ISimpleGraphDocument).Assembly;
            yield return typeof(IDummyDocument).Assembly;
            yield return typeof(ITmTreeBrowserDocument).Assembly;
            yield return typeof(IOikDataApi).Assembly;
            yield return typeof(IMapV2Document).Assembly;
            yield return typeof(IDocumentsCatalogDocument).Assembly;
            yield return typeof(ICimTreeBrowserDocument).Assembly;
            yield return typeof(Belbeno.Oik.Modules.Tob.Interfaces.IModule).Assembly;
        }

        protected override Infrastructure CreateAppInfractructure() {
            // The only place this code creates MyInfrastructure, the type that
            // MyInfrastructure.Instance casts the base instance to.
            return new MyInfrastructure();
        }
        #endregion


    }
}
