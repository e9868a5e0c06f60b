/*
 * Loads the event-broker monitor configuration from the database when the document initializes. It
 * wraps each stored monitor in a Monitor object that holds a reference back to this document, and
 * keeps them in an observable collection for the view. Adding, generating a default monitor and
 * removing a monitor each save right away. The sound commands only set IsModified, and their
 * changes are written by the Save command or by SaveDataOnClose. Save stops with an error toast
 * when two monitors share an Id. Otherwise it writes the database, clears IsModified, publishes a
 * settings-edited message and shows a toast.
 */
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Events.Interfaces;
using Belbeno.Oik.Utils;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Events.Documents.Configurator
{
    [SingletonDocument(FactoryId = 303u, FactoryName = "Настройка мониторинга событий", DocumentType = typeof(IEventsConfiguratorDocument))]
    [Export(typeof(IEventsConfiguratorDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class EventsConfiguratorVm : Document, IEventsConfiguratorDocument
    {
        private IEventsConfiguratorDocumentView? _view;
        private Monitor? _currentMonitor;
        #region properties
        public IInfrastructure Infr { get; }
        public Monitor? CurrentMonitor
        {
            get
            {
                return _currentMonitor;
            }
            set
            {
                // Compared by reference, so assigning the same Monitor instance again raises no
                // property-change notification.
                if (ReferenceEquals(_currentMonitor, value))
                    return;
                _currentMonitor = value;
                NotifyOfPropertyChange(nameof(CurrentMonitor));
            }
        }
        /// <summary>
        /// Starts empty and is refilled as a whole by LoadData; the view binds to it.
        /// </summary>
        public Caliburn.Micro.BindableCollection<Monitor> Monitors { get; } = [];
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
        public ICommand MonitorSelectAllClassesCommand { get; }
        public ICommand MonitorUnselectAllClassesCommand { get; }
        public ICommand MonitorSelectAllAckTypesCommand { get; }
        public ICommand MonitorUnselectAllAckTypesCommand { get; }
        public ICommand AddMonitorCommand { get; }
        public ICommand GenerateDefaultMonitorsCommand { get; }
        public ICommand SaveCommand { get; }
        #endregion properties

        #region constructor
        [ImportingConstructor]
        public EventsConfiguratorVm(IInfrastructure infr)
        {
            Infr = infr;
            DisplayName = "Настройка мониторинга событий";
            // The new monitor gets the smallest unused positive integer Id. It is saved before it
            // becomes the current selection.
            AddMonitorCommand = new RelayCommand
            (
                _ =>
                {
                    Monitor monitor = new Monitor(this, new TmEventBrokerDto.Monitor())
                    {
                        Id = GetSuitableNewSetId()
                    };
                    Monitors.Add(monitor);
                    Save();
                    CurrentMonitor = monitor;
                }
            );
            GenerateDefaultMonitorsCommand = new RelayCommand
            (
                _ =>
                {
                    // Repeats the can-execute check below, so running the command while any
                    // monitor exists does nothing.
                    if (Monitors.Count > 0)
                        return;
                    // The collection is known to be empty here, so the fixed Id "1" cannot clash
                    // with another monitor.
                    Monitor monitor = new Monitor(this, new TmEventBrokerDto.Monitor())
                    {
                        Id = "1",
                        Name = "Монитор событий",
                        DeleteBan = true,
                        UseSound = false,
                        UseFilter = false
                    };
                    // No event types require acknowledgement, and every type, category, importance
                    // and class filter item is checked.
                    monitor.SetNeedAckTypes(Belbeno.Oik.Tm.Interfaces.TmEventTypes.None);
                    monitor.FilterTypeItems.ForEach(t => t.IsChecked = true);
                    monitor.FilterCategoryItems.ForEach(t => t.IsChecked = true);
                    monitor.FilterImportanceItems.ForEach(imp => imp.IsChecked = true);
                    monitor.FilterClassItems.ForEach(cl => cl.IsChecked = true);
                    Monitors.Add(monitor);
                    Save();
                    CurrentMonitor = monitor;
                },
                _ => Monitors.Count == 0
            );
            MonitorRemoveCommand = RelayCommand.Create<Monitor>
                (
                    async monitor =>
                    {
                        // If the user cancels the dialog, the collection stays unchanged and
                        // nothing is saved.
                        if (!await GetRelevantModalService().ConfirmAsync(new ConfirmDialogOptions { Title = "Удаление монитора", Content = $"Подтвердите удаление монитора \"{monitor.Name}\"", OkButtonContent = "Удалить монитор" }))
                            return;
                        Monitors.Remove(monitor);
                        Save();
                        // Keeps the current selection if one is set. Otherwise it selects the
                        // first remaining monitor, or null when none is left.
                        CurrentMonitor = CurrentMonitor ?? Monitors.FirstOrDefault();
                    }
                );
            SaveCommand = new RelayCommand
                (
                    _ => Save()
                );
            MonitorSelectForSoundCommand = RelayCommand.Create<Monitor>(target =>
            {
                // Matches by reference, so only the target ends up with UseSound true and every
                // other monitor gets false. The change is marked as unsaved, not written.
                Monitors.ForEach(monitor => monitor.UseSound = ReferenceEquals(monitor, target));
                IsModified = true;
            });
            MonitorToggleUseSoundCommand = RelayCommand.Create<Monitor>(target =>
            {
                target.UseSound = !target.UseSound;
                IsModified = true;
            });
            // These delegate to the Monitor's own select and unselect methods. Nothing here sets
            // IsModified or saves.
            MonitorSelectAllTypesCommand = RelayCommand.Create<Monitor>(p => p.SelectAllTypes());
            MonitorUnselectAllTypesCommand = RelayCommand.Create<Monitor>(p => p.UnselectAllTypes());
            MonitorSelectAllCategoriesCommand = RelayCommand.Create<Monitor>(p => p.SelectAllCategories());
            MonitorUnselectAllCategoriesCommand = RelayCommand.Create<Monitor>(p => p.UnselectAllCategories());
            MonitorSelectAllImportancesCommand = RelayCommand.Create<Monitor>(p => p.SelectAllImportances());
            MonitorUnselectAllImportancesCommand = RelayCommand.Create<Monitor>(p => p.UnselectAllImportances());
            MonitorSelectAllClassesCommand = RelayCommand.Create<Monitor>(p => p.SelectAllClasses());
            MonitorUnselectAllClassesCommand = RelayCommand.Create<Monitor>(p => p.UnselectAllClasses());
            MonitorSelectAllAckTypesCommand = RelayCommand.Create<Monitor>(p => p.SelectAllAckTypes());
            MonitorUnselectAllAckTypesCommand = RelayCommand.Create<Monitor>(p => p.UnselectAllAckTypes());
        }
        #endregion constructor

        #region base override
        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();
            OverrideViewType(typeof(EventsConfiguratorView));
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Caches the loaded view only if it implements the view interface; otherwise the cache
            // becomes null.
            _view = view as IEventsConfiguratorDocumentView;
        }
        public override object GetView(object? context = null)
        {
            // Falls back to the base lookup until a matching view has been loaded.
            return _view ?? base.GetView(context);
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            LoadData();
        }
        protected override void OnActivate()
        {
            base.OnActivate();
            RefreshView();
        }
        #endregion base override
        #region event handlers
        private void LoadData()
        {
            var monitors = new System.Collections.Generic.List<Monitor>();
            // The configuration comes back through an out parameter and may be null.
            Infr.DbService.DbReadEventBrokerConfiguration(out TmEventBrokerDto? dto);
            // A null configuration or a null monitor list leaves the collection empty.
            dto?.Monitors?.ForEach(dto => monitors.Add(new Monitor(this, dto)));
            // The list is built first and then swapped in, so the collection is cleared and
            // refilled in one step.
            Monitors.Clear();
            Monitors.AddRange(monitors);
        }
        private void Save()
        {
            // Nothing is written while any Id repeats. On close this means the edits are not
            // persisted either.
            if (HasConflictingIds())
            {
                Infr.ToastService.ShowError(this, "Найдены повторяющиеся номера мониторов событий, сохранение невозможно", true);
                return;
            }
            TmEventBrokerDto dto = new TmEventBrokerDto
            {
                Monitors = []
            };
            Monitors.ForEach(monitor =>
            {
                // Monitors with a null or empty Id are left out of the stored configuration but
                // stay in the collection.
                if (string.IsNullOrEmpty(monitor.Id))
                    return;
                dto.Monitors.Add(monitor.ToDto());
            });
            // An exception from the database write, the publish or the toast is shown as an error
            // toast. IsModified is cleared only after the write succeeds and before the message is
            // published.
            try
            {
                Infr.DbService.DbUpdateEventBrokerConfiguration(dto);
                IsModified = false;
                Infr.MqService.PublishSettingsUserEventMonitoringEdited();
                Infr.ToastService.Show(this, "Настройки мониторов сохранены, вступят в силу после следующего входа в систему", false);
            }
            catch (Exception ex)
            {
                Infr.ToastService.ShowError(this, ex.Message, true);
            }
        }
        protected override bool IsSaveFacility()
        {
            return true;
        }

        protected override void SaveDataOnClose()
        {
            // Closing the document runs the same validation and save path as the Save command.
            Save();
        }
        #endregion event handlers

        #region private members
        /// <summary>
        /// Counts up from 1 until no monitor has that Id as a string. For example, with Ids "1",
        /// "2" and "4" it returns "3".
        /// </summary>
        private string GetSuitableNewSetId()
        {
            int newId = 1;
            // The match is on exact string equality, so an Id such as "01" does not block 1.
            while (Monitors.Any(s => s.Id == newId.ToString()))
            {
                newId++;
            }
            return newId.ToString();
        }
        private bool HasConflictingIds()
        {
            // Any repeated key counts as a conflict, including two monitors whose Id is empty or
            // null.
            return Monitors.GroupBy(s => s.Id).Any(s => s.Count() > 1);
        }
        #endregion private members
    }
}
