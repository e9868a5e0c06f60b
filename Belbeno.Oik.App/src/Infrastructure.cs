/*
 * Extends the shared Infrastructure with this application's setup, which runs through the base
 * class's overridable hooks. Initialization registers the object in the IoC container, then
 * relabels presentation items and registers the demo document factories. Database-based
 * configuration builds one document factory and workspace singleton per live event monitor. It
 * records their keys in _tmEventMonitorDocFactoryKeys so a later run can remove them first. It
 * then points the general events monitor factory and the events widget factories at the broker's
 * sound monitor. ShowDocumentForLiveEventMonitor opens those monitor documents through the same
 * factory ids.
 */
using System;
using System.Collections.Generic;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Resources;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using AppNs.Ui;
using AppNs.Ui.D1Input;
using AppNs.Ui.D1Pages;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Utils;
using Serilog;
using Tin.Core.Commands;

namespace AppNs {
    public interface IMyInfrastructure : IInfrastructure {
    }

    public class MyInfrastructure : Infrastructure, IMyInfrastructure {
        #region Static members

        /// <summary>
        /// A plain cast, so it throws InvalidCastException if the base instance is some other
        /// Infrastructure type, and gives null if none is set.
        /// </summary>
        public new static MyInfrastructure Instance => (MyInfrastructure) Infrastructure.Instance;

        #endregion

        #region Overriden members

        protected override void OnInitialize() {
            base.OnInitialize();
            // Runs after the base initialization so that code resolving IMyInfrastructure gets
            // this same object rather than a separate one.
            Bootstrapper.AddToIoc<IMyInfrastructure>(this);
        }

        protected override void OnInitialize2() {
            base.OnInitialize2();
            // Each call replaces the item with the given numeric id, setting its caption and icon
            // glyph; id 16 gets a caption with no glyph.
            DataContext.ReplacePresentationItem(10u, "Дата/Время", '\uE107');
            DataContext.ReplacePresentationItem(11u, "Телеметрия", '\uE021');
            DataContext.ReplacePresentationItem(12u, "Графики", '\uE501');
            DataContext.ReplacePresentationItem(13u, "Тревоги", '\uE665');
            DataContext.ReplacePresentationItem(14u, "События", '\uE665');
            DataContext.ReplacePresentationItem(15u, "Ссылки", '\uE135');
            DataContext.ReplacePresentationItem(16u, "Разное");
        }

        protected override void ModifyRegularDocFactories(IDocFactoryService<IDocument> fs) {
            // These keys are the ones the D1Input view model uses to create nested copies of
            // itself, so changing a key here breaks those calls.
            fs.RegisterFactory<ID1InputDocument>(new VarKey(FactoryIds.D1Input), "Demo Input");
            fs.RegisterFactory<ID1PagesDocument>(new VarKey(FactoryIds.D1Pages), "Demo Input Data Of Multiple Pages");
            fs.RegisterFactory<IInputStringDocument>(new VarKey(FactoryIds.InputString),
                                                     "Input String");
        }

        /// <summary>
        /// Adds no widget factories, leaving the widget factory service as the base configured it.
        /// </summary>
        protected override void ModifyWidgetFactories(IDocFactoryService<IWidget> fs) {
        }

        protected override IEnumerable<IDocFactory> GetCanvasWorkspaceToolFactories(Sides side) {
            // The caller receives null rather than an empty sequence for every side.
            return null;
        }

        public override IDocument CreateStartPage() {
            return MakeDocument(VarKeys.StartPage);
        }

        protected override void OnShellLoadedHook1() {
            base.OnShellLoadedHook1();
        }


        /// <summary>
        /// Factories and singleton items recorded by earlier runs are removed before the current
        /// monitors are registered, so each run reflects the broker's present monitor list.
        /// </summary>
        protected override void ProceedDbBasedConfiguration() {
            //удаляем всё что касается мониторов тмсобий. 
            foreach (VarKey factoryKey in _tmEventMonitorDocFactoryKeys) {
                RegularDocFactoryService.RemoveFactory(factoryKey);
                WorkspaceSingletonManager.RemoveItem(factoryKey.AsString());
            }

            //добавляем фабрики 
            foreach (TmEventMonitor eventMonitor in TmEventBrokerProtected.Monitors) {
                string monitorId = eventMonitor.Id;
                // The factory id is derived from the monitor id, and
                // ShowDocumentForLiveEventMonitor derives it the same way to find the singleton
                // factory again.
                string factoryId = FactoryIds.BuildDocFactoryIdForEventMonitor(monitorId);
                var factoryKey = new VarKey(factoryId);
                IDocFactory fac = RegularDocFactoryService
                                  .RegisterFactory<IEventsMonitorDocument>(factoryKey, "Монитор событий [" + monitorId + "]")
                                  .SetIconUri(ImageUri.TabEventsMonitor)
                                  .SetConf(conf =>
                                           {
                                               // The monitor id becomes the document id in the
                                               // factory's configuration, which is how a document
                                               // made by this factory knows which monitor to show.
                                               conf.SetDocId(new VarKey(monitorId));
                                           })
                                  .AsFactory();
                // Registered as a workspace singleton under the string factory id, so showing it
                // reuses one document per monitor.
                WorkspaceSingletonManager.AddItem(factoryId, fac, WorkspaceHolderLockSeverity.Report);
                // Kept so the next call to this method can remove this factory and singleton item.
                _tmEventMonitorDocFactoryKeys.Add(factoryKey);
            }

            //конфигурируем фабрики 
            string defaultSoundEventMonitorId = TmEventBrokerProtected.SoundMonitor?.Id;
            // Without a sound monitor, the default monitor and widget factories keep whatever
            // document id they already had.
            if (defaultSoundEventMonitorId != null) {
                var defaultDocId = new VarKey(defaultSoundEventMonitorId);
                new uint[] { FactoryIds.EventsMonitor }
                .ForEach(factoryId => { RegularDocFactoryService.FindFactory(new VarKey(factoryId))?.GetConfUnsafe().SetDocId(defaultDocId); });
                new uint[] { FactoryIds.EventsBarsWidget, FactoryIds.EventsLatest6X1Widget, FactoryIds.EventsLatest6X2Widget, FactoryIds.EventsLatest8X1Widget, FactoryIds.EventsLatest8X2Widget }
                .ForEach(factoryId => { WidgetFactoryService.FindFactory(new VarKey(factoryId))?.GetConfUnsafe().SetDocId(defaultDocId); });
            }
        }

        /// <summary>
        /// An empty monitorId falls back to the sound monitor, and with neither the method shows
        /// nothing. A per-monitor singleton factory is tried first. If it is missing or singletons
        /// are not wanted, the general EventsMonitor factory is used with the monitor id as
        /// document key. If that factory is also missing, nothing is shown.
        /// </summary>
        public override void ShowDocumentForLiveEventMonitor(string monitorId = null, bool useSingleton = true,
                                                             IWorkspaceHolder preferredHolder = null) {
            if (String.IsNullOrEmpty(monitorId)) {
                monitorId = TmEventBrokerProtected.SoundMonitor?.Id;
            }
            if (String.IsNullOrEmpty(monitorId)) {
                return;
            }

            if (useSingleton) {
                //показываем одиночный документ		
                var factoryKey = new VarKey(FactoryIds.BuildDocFactoryIdForEventMonitor(monitorId));
                var factory = RegularDocFactoryService.FindFactory(factoryKey);
                if (factory != null) {
                    Shell.ShowDocument(factory, preferredHolder);
                    return;
                }
            }
            //показываем многоэкземплярный документ - сначала проверяем наличие 
            TmEventBrokerProtected.FindMonitor(monitorId);
            var factory2 = RegularDocFactoryService.FindFactory(VarKeys.EventsMonitor);
            if (factory2 != null) {
                Shell.ShowDocument(factory2, preferredHolder, new VarKey(monitorId));
                return;
            }
        }
        #endregion

        #region Fields and properties

        //список всего что связано с фабриками документов для живых мониторов событий
        readonly List<VarKey> _tmEventMonitorDocFactoryKeys = new List<VarKey>();

        #endregion

    }
}
