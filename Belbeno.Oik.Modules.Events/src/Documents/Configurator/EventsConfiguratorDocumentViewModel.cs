/*
 * View model for a document that edits the list of event monitors. It reads the event broker
 * configuration into Monitor objects on initialization and writes them back through Save. Add,
 * generate-default, remove and the save command change Monitors and then call Save at once. The
 * sound commands only mark the document modified. Save refuses to write when two monitors share an
 * Id and leaves out monitors with an empty Id. On success it clears the modified flag and
 * publishes a settings-edited message, and closing the document runs the same Save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Modules.Events.Misc;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Tin.Core;
using Tin.Core.Commands;
using MonitorDto = AppBaseNs.DataServices.TmEventBrokerDto.Monitor;

namespace Belbeno.Oik.Modules.Events.Documents.Configurator
{
    [Export(typeof(IEventsConfiguratorDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [SingletonDocument(FactoryId = FactoryIds.EventsConfigurator, DocumentType = typeof(IEventsConfiguratorDocument),
        FactoryName = "Настройка мониторинга событий")]
    public sealed class EventsConfiguratorDocumentViewModel : Document, IEventsConfiguratorDocument
    {
        private Monitor _currentMonitor;

        [ImportingConstructor]
        public EventsConfiguratorDocumentViewModel(IInfrastructure infr)
        {
            Infr = infr;
            DisplayName = "Настройка мониторинга событий";

            // Adds a monitor with the lowest unused numeric Id, saves, then selects it. If Save
            // refuses because of duplicate Ids, the new monitor still stays in the list unsaved.
            AddMonitorCommand = new RelayCommand(delegate
                {
                    var monitorDto = new MonitorDto();
                    var monitor = new Monitor(this, monitorDto) { Id = GetSuitableNewSetId() };
                    Monitors.Add(monitor);
                    Save();
                    CurrentMonitor = monitor;
                }
            );

            GenerateDefaultMonitorsCommand = new RelayCommand(
                delegate
                {
                    // Repeats the can-execute predicate below, so a call that bypasses it cannot
                    // seed a second default next to existing monitors.
                    if (Monitors.Count > 0)
                    {
                        return;
                    }
                    var monitorDto = new MonitorDto();
                    // The seed monitor has Id "1" and DeleteBan set, with sound and filtering off.
                    // No event type needs acknowledgement, and every type, category and importance
                    // item is checked.
                    var monitor = new Monitor(this, monitorDto) { Id = "1", Name = "Монитор событий", DeleteBan = true, UseSound = false, UseFilter = false };
                    monitor.SetNeedAckTypes(TmEventTypes.None);
                    monitor.FilterTypeItems.ForEach(t => t.IsChecked = true);
                    monitor.FilterCategoryItems.ForEach(t => t.IsChecked = true);
                    monitor.FilterImportanceItems.ForEach(imp => imp.IsChecked = true);
                    Monitors.Add(monitor);
                    Save();
                    CurrentMonitor = monitor;
                },
                p => Monitors.Count == 0
            );

            MonitorRemoveCommand = RelayCommand.Create<Monitor>(async monitor =>
                {
                    // Removal waits for the user's confirmation; cancelling leaves the list and
                    // the database untouched.
                    if (!await this.GetRelevantModalService().ConfirmAsync(new ConfirmDialogOptions
                    {
                        Title = "Удаление монитора",
                        Content = "Подтвердите удаление монитора \"" + monitor.Name + "\"",
                        OkButtonContent = "Удалить монитор"
                    }))
                    {
                        return;
                    }
                    Monitors.Remove(monitor);
                    Save();
                    // An existing selection is kept even if it is the removed monitor; the first
                    // remaining monitor is picked only when nothing was selected.
                    CurrentMonitor = CurrentMonitor ?? Monitors.FirstOrDefault();
                }
            );

            SaveCommand = new RelayCommand(p => { Save(); });

            MonitorSelectForSoundCommand = RelayCommand.Create<Monitor>(target =>
                {
                    // Makes sound exclusive: the target gets UseSound true and every other monitor
                    // false. Nothing is stored until Save; the document is only marked modified.
                    Monitors.ForEach(monitor => monitor.UseSound = monitor == target);
                    IsModified = true;
                }
            );

            MonitorToggleUseSoundCommand = RelayCommand.Create<Monitor>(target =>
                {
                    // Flips only the target, so unlike the command above several monitors can have
                    // sound on at once.
                    target.UseSound = !target.UseSound;
                    IsModified = true;
                }
            );

            // The bulk select and unselect commands delegate to the Monitor and do not set
            // IsModified at this level.
            MonitorSelectAllTypesCommand = RelayCommand.Create<Monitor>(p => p.SelectAllTypes());
            MonitorUnselectAllTypesCommand = RelayCommand.Create<Monitor>(p => p.UnselectAllTypes());
            MonitorSelectAllCategoriesCommand = RelayCommand.Create<Monitor>(p => p.SelectAllCategories());
            MonitorUnselectAllCategoriesCommand = RelayCommand.Create<Monitor>(p => p.UnselectAllCategories());
            MonitorSelectAllImportancesCommand = RelayCommand.Create<Monitor>(p => p.SelectAllImportances());
            MonitorUnselectAllImportancesCommand = RelayCommand.Create<Monitor>(p => p.UnselectAllImportances());
            MonitorSelectAllAckTypesCommand = RelayCommand.Create<Monitor>(p => p.SelectAllAckTypes());
            MonitorUnselectAllAckTypesCommand = RelayCommand.Create<Monitor>(p => p.UnselectAllAckTypes());
        }

        public IInfrastructure Infr { get; }

        public override bool IsSystemDocument => true;

        public ICommand MonitorRemoveCommand { get; }

        public ICommand MonitorSelectForSoundCommand { get; }

        public ICommand MonitorToggleUseSoundCommand { get; }

        public ICommand MonitorSelectAllTypesCommand { get; }

        public ICommand MonitorUnselectAllTypesCommand { get; }

        public ICommand MonitorSelectAllCategoriesCommand { get; }

        public ICommand MonitorUnselectAllCategoriesCommand { get; }

        public ICommand MonitorSelectAllImportancesCommand { get; }

        public ICommand MonitorUnselectAllImportancesCommand { get; }

        public ICommand MonitorSelectAllAckTypesCommand { get; }

        public ICommand MonitorUnselectAllAckTypesCommand { get; }

        public ICommand AddMonitorCommand { get; }

        public ICommand GenerateDefaultMonitorsCommand { get; }

        public ICommand SaveCommand { get; }

        /// <summary>
        /// Order of this list is the order written to the DTO on Save.
        /// </summary>
        public BindableCollection<Monitor> Monitors { get; } = new BindableCollection<Monitor>();

        public Monitor CurrentMonitor
        {
            get => _currentMonitor;
            set
            {
                // Skips the change notification when the same value is assigned again.
                if (_currentMonitor == value)
                {
                    return;
                }
                _currentMonitor = value;
                this.NotifyOfPropertyChange(nameof(CurrentMonitor));
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Caliburn runs OnInitialize once, so the database is read a single time. Later
            // activations only refresh the view and do not reload.
            LoadData();
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            RefreshView();
        }

        private void LoadData()
        {
            var monitors = new List<Monitor>();
            // A null result or null Monitors list yields an empty collection. The new items are
            // built first and then swapped in with Clear and AddRange.
            Infr.DbService.DbReadEventBrokerConfiguration(out var result);
            result?.Monitors?.ForEach(dto => monitors.Add(new Monitor(this, dto)));
            Monitors.Clear();
            Monitors.AddRange(monitors);
        }

        private void Save()
        {
            // Any duplicate Id, including two empty or null Ids that would be skipped anyway,
            // blocks the whole save and leaves IsModified unchanged.
            if (HasConflictingIds())
            {
                // Нельзя сохранить
                Infr.ToastService.ShowError(this, "Найдены повторяющиеся номера мониторов событий, сохранение невозможно", stayLonger: true);
                return;
            }
            var dto = new TmEventBrokerDto();
            var monitors = dto.Monitors = new List<MonitorDto>();
            Monitors.ForEach((Monitor monitor) =>
            {
                // Monitors without an Id are left out of the stored configuration but remain in
                // the list.
                if (string.IsNullOrEmpty(monitor.Id))
                {
                    return;
                }
                monitors.Add(monitor.ToDto());
            });
            try
            {
                // IsModified is cleared and the message is published only after the database write
                // returns. An exception shows its message and keeps the document modified.
                Infr.DbService.DbUpdateEventBrokerConfiguration(dto);
                IsModified = false;
                Infr.MqService.PublishSettingsUserEventMonitoringEdited();
                Infr.ToastService.Show(this, "Настройки мониторов сохранены, вступят в силу после следующего входа в систему");
            }
            catch (Exception e)
            {
                Infr.ToastService.ShowError(this, e.Message, stayLonger: true);
            }
        }

        protected override bool IsSaveFacility() => true;

        protected override void SaveDataOnClose() => Save();

        private string GetSuitableNewSetId()
        {
            // Probes upward from 1: with Ids "1", "2", "4" the loop stops at 3 and returns "3".
            // Ids that are not numbers never match and are ignored.
            var newId = 1;
            while (Monitors.Any(s => s.Id == newId.ToString()))
            {
                newId++;
            }
            return newId.ToString();
        }

        private bool HasConflictingIds()
        {
            // Ids are compared as strings, so "01" and "1" do not count as a conflict.
            return Monitors.GroupBy(s => s.Id).Any(s => s.Count() > 1);
        }
    }
}
