/*
 * Manages the user's saved bar templates: add a template from the current non-empty bars, remove,
 * reorder or apply one. Each activation rebuilds the list from the data context's template
 * collection, locked templates first and then by OrderIx. Adds and moves set a dirty flag, both
 * directly and through the collection's CollectionChanged handler. The order of unlocked templates
 * is written back through the update API only on deactivation, and only when that flag is set.
 * Applying a template loads its XML through a BarsLoader after the user confirms.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SingletonDocuments.BarsManager
{
    public partial class TemplateListView : UserControl, IBarsTemplateListView
    {
        public TemplateListView()
        {
            InitializeComponent();
        }

        public void SetFocusToNewNameTextBox()
        {
            // The existing text is selected before focusing, so typing replaces it.
            NewNameTextBox.SelectAll();
            NewNameTextBox.Focus();
        }
    }

    [ViewType(typeof(TemplateListView))]
    [Export(typeof(IBarsTemplateListDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TemplateListVm : Document, IBarsTemplateListDocument, IPartImportsSatisfiedNotification, ITemplateOwner
    {
        private IInfrastructure _infr;
        public IInfrastructure Infr => _infr;

        private IShell _shell;

        private readonly BindableCollection<Template> _templates = new BindableCollection<Template>();
        public BindableCollection<Template> Templates => _templates;

        private Template _currentTemplate;
        public ICommand TemplateRemoveCommand { get; }
        public ICommand TemplateUpCommand { get; }
        public ICommand TemplateDownCommand { get; }
        public ICommand TemplateBuildBarCommand { get; }

        public Template CurrentTemplate
        {
            get => _currentTemplate;
            set
            {
                // The reference check skips a redundant property-change notification.
                if (_currentTemplate == value) return;

                _currentTemplate = value;
                NotifyOfPropertyChange(nameof(CurrentTemplate));
            }
        }

        private bool _isAddDialogVisible = false;
        public bool IsAddDialogVisible
        {
            get => _isAddDialogVisible;
            set => this.SetPropertyValue(ref _isAddDialogVisible, value, () => IsAddDialogVisible);
        }

        private string _newName;
        public string NewName
        {
            get => _newName;
            set => this.SetPropertyValue(ref _newName, value, () => NewName);
        }

        public ICommand ToggleAddDialogCommand { get; }

        private void ToggleAddDialog()
        {
            IsAddDialogVisible = !IsAddDialogVisible;
            if (IsAddDialogVisible)
            {
                // _view is null until a view is attached, in which case focus is not moved.
                _view?.SetFocusToNewNameTextBox();
            }
        }

        public ICommand AddTemplateCommand { get; }

        private bool _hasChangesOfOrder;

        public TemplateListVm()
        {
            // Only Add and Move actions mark the order as changed; Remove and Reset actions, such
            // as Clear, leave the flag as it is.
            _templates.CollectionChanged += (s, e) =>
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                        _hasChangesOfOrder = true;
                        break;
                    default: break;
                }
            };

            ToggleAddDialogCommand = new RelayCommand(p => { ToggleAddDialog(); });

            AddTemplateCommand = new RelayCommand(p =>
                {
                    var bars = _shell.GetNonEmptyBars().ToArray();
                    // With no non-empty bars, nothing is added and the add dialog stays open.
                    if (bars.Length == 0) return;

                    // _newName is passed as it stands and may be null or empty.
                    var apiResult = _infr.DataContext.BarsTemplateUpdateApi.Add(bars, _newName);
                    var template = new Template(this, apiResult);

                    _templates.Add(template);
                    CurrentTemplate = template;
                    _hasChangesOfOrder = true;

                    NewName = string.Empty;
                    IsAddDialogVisible = false;
                }
            );

            TemplateRemoveCommand = new RelayCommand(p =>
            {
                var template = (Template)p;

                // Locked templates are skipped here, although the command's CanExecute does not
                // exclude them.
                if (template.IsLocked) return;

                var confirmResult = _infr.WindowModalService.Confirm(new ConfirmDialogOptions
                {
                    Title = "Удаление шаблона",
                    Content = $"Подтвердите удаление шаблона \"{template.Name}\"",
                    OkButtonContent = "Удалить шаблон",
                });

                if (!confirmResult) return;

                _infr.DataContext.BarsTemplateUpdateApi.Remove(template.Id);

                _templates.Remove(template);
                // The first remaining template becomes current only when nothing is selected; on
                // an empty list that leaves null.
                CurrentTemplate = CurrentTemplate ?? _templates.FirstOrDefault();
            });

            // CanExecute always returns true, so locked templates can be applied too.
            TemplateBuildBarCommand = new RelayCommand(async p =>
            {
                var template = (Template)p;

                var confirmResult = _infr.WindowModalService.Confirm(new ConfirmDialogOptions
                {
                    Title = "Применение шаблона",
                    Content = $"Подтвердите применение шаблона \"{template.Name}\"",
                    OkButtonContent = "Применить шаблон",
                });

                if (!confirmResult) return;

                using (var barsLoader = new BarsLoader())
                {
                    // The load is awaited, so the loader is disposed only after it completes.
                    await barsLoader.LoadFromXmlStringAsync(template.XmlContent, LoadOptions.None);
                }
            }, p => true);            

            TemplateUpCommand = new RelayCommand(p =>
                {
                    var template = (Template)p;

                    if (template.IsLocked) return;

                    var ix = _templates.IndexOf(template);

                    // CanExecute delegates to CanMoveUp. For example, the template at index 3
                    // moves to index 2, and the one at index 2 shifts to index 3.
                    _templates.Move(ix, ix - 1);
                    _hasChangesOfOrder = true;
                },
                p => ((Template)p).CanMoveUp());

            TemplateDownCommand = new RelayCommand(p =>
                {
                    var template = (Template)p;

                    if (template.IsLocked) return;

                    var ix = _templates.IndexOf(template);
                    // CanExecute delegates to CanMoveDown. For example, the template at index 2
                    // moves to index 3.
                    _templates.Move(ix, ix + 1);
                    _hasChangesOfOrder = true;
                },
                p => ((Template)p).CanMoveDown());
        }

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();
            OverrideViewType(typeof(TemplateListView));
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            _infr = IoC.Get<IInfrastructure>();
            _shell = _infr.Shell;
        }

        private IBarsTemplateListView _view;

        protected override void OnViewAttached(object view, object context)
        {
            if (_view != null && view != _view) Throws.Error();

            _view = view as IBarsTemplateListView;
            Requires.Reference.NotNull(_view, nameof(IBarsTemplateListView));
        }

        public override string GetFullDisplayName()
        {
            return "Шаблоны панелей виджетов";
        }

        protected override string GetShortDisplayName()
        {
            return "Шаблоны панелей виджетов";
        }

        public override object GetView(object context = null)
        {
            return _view ?? base.GetView(context);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Each activation replaces the in-memory list, so any changed order was already saved
            // by the previous deactivation.
            PopulateItems();
            RefreshView();
        }

        protected override void OnDeactivate(bool close)
        {
            if (_hasChangesOfOrder)
            {
                // The save runs only if an add or move happened since the last save.
                SaveChangesOfOrder();
                _hasChangesOfOrder = false;
            }

            base.OnDeactivate(close);
        }

        private void PopulateItems()
        {
            var list = new List<Template>();

            var dict = _infr.DataContext.BarsTemplateCollection;
            // A null collection leaves the list empty.
            if (dict != null)
            {
                dict.Values.ForEach(dto => list.Add(new Template(this, dto)));
            }

            list.Sort((it1, it2) =>
            {
                // Comparing it2 to it1 puts true before false, so locked templates come first;
                // ties fall back to ascending OrderIx. Example: locked (5), unlocked (3), unlocked
                // (1) sort as locked, 1, 3.
                var res = it2.IsLocked.CompareTo(it1.IsLocked);

                if (res == 0) res = it1.OrderIx.CompareTo(it2.OrderIx);
                return res;
            });

            _templates.Clear();
            _templates.AddRange(list);
        }

        private void SaveChangesOfOrder()
        {
            _hasChangesOfOrder = false;

            // Unlocked templates are renumbered in list order from 510 in steps of 10, so three of
            // them get 510, 520 and 530. Each new value is sent separately through UpdateOrderIx,
            // and locked templates keep their stored OrderIx.
            var orderIx = 500;

            _templates.
                Where(it => !it.IsLocked).
                ForEach(it =>
                {
                    orderIx += 10;
                    it.OrderIx = orderIx;
                    _infr.DataContext.BarsTemplateUpdateApi.UpdateOrderIx(it.Id, it.OrderIx);
                }
            );
        }

        public override void RefreshView()
        {
            base.RefreshView();
        }
    }
}
