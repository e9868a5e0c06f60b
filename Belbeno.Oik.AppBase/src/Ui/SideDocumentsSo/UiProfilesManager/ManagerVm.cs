/*
 * Side-panel document listing the user's saved UI profiles, each an Item wrapping a UiProfileDto
 * from the database. The user can add, rename, delete, apply or mark one for login, and can pick
 * the after-login policy. Adding serializes the current environment to XML and inserts it at once,
 * and rename and delete call Save right away. Default selection and policy changes only set
 * IsModified and wait for Save. Since _isLive is true, OnActivate reads the profiles and
 * OnDeactivate saves pending changes before clearing the list; Infr.InEditUiProfiles is true only
 * while the document is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Utils;
using Telerik.Windows.Data;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.SideDocumentsSo.UiProfilesManager
{
    /// <summary>
    /// MEF NonShared creation gives every import its own ManagerVm instance, so list state is never
    /// shared between openings.
    /// </summary>
    [SideDocument(FactoryName = "Настройка профилей интерфейса",
                  FactoryId = "UiProfilesManager",
                  Sides = Sides.Right,
                  DocumentType = typeof(IUiProfilesManagerDocument),
                  StaysOpen = true)]
    [Export(typeof(IUiProfilesManagerDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class ManagerVm : Document, IUiProfilesManagerDocument, IUiProfilesItemOwner
    {
        private IUiProfilesManagerView _view;
        public IInfrastructure Infr { get; }
        public ICommand ItemRemoveCommand { get; }
        public ICommand ItemRenameCommand { get; }
        public ICommand ItemApplyCommand { get; }
        public ICommand ItemSelectForLoginCommand { get; }
        public ICommand AddItemCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand GoBarsManagerCommand { get; }
        public ICommand ExportEnvironmentToFileCommand { get; }
        public ICommand ImportEnvironmentFromFileCommand { get; }


        /// <summary>
        /// Selection is not persisted, so unlike AfterLoginPolicy this setter does not set
        /// IsModified.
        /// </summary>
        private Item _currentItem;
        public Item CurrentItem
        {
            get => _currentItem;
            set
            {
                if (_currentItem == value)
                    return;
                _currentItem = value;
                NotifyOfPropertyChange(nameof(CurrentItem));
            }
        }

        private bool _isAddDialogVisible;
        public bool IsAddDialogVisible
        {
            get => _isAddDialogVisible;
            set => SetPropertyValue(ref _isAddDialogVisible, value);
        }

        private string _newName;
        public string NewName
        { 
            get => _newName;
            set => SetPropertyValue(ref _newName, value);
        }

        public BindableCollection<Item> Items { get; } = new BindableCollection<Item>();

        public ICommand ToggleAddDialogCommand { get; }
        private void ToggleAddDialog()
        {
            IsAddDialogVisible = !IsAddDialogVisible;
            if (IsAddDialogVisible)
                _view?.SetFocusToNewNameTextBox();
        }



        /// <summary>
        /// The constructor seeds the field directly, so opening the document does not mark it
        /// modified; only a real change through the setter makes Save write user settings.
        /// </summary>
        private AfterLoginPolicy _afterLoginPolicy;
        public AfterLoginPolicy AfterLoginPolicy
        {
            get => _afterLoginPolicy;
            set
            {
                if (_afterLoginPolicy == value)
                    return;
                _afterLoginPolicy = value;
                IsModified = true;
                NotifyOfPropertyChange(nameof(AfterLoginPolicy));

            }
        }
        public IEnumerable<EnumMemberViewModel> AfterLoginPolicyChoices
        {
            get
            {
                return EnumDataSource.FromType<AfterLoginPolicy>();
            }
        }




        /// <summary>
        /// When true, data is reloaded on every activation and dropped on deactivation; when false,
        /// it would load once in OnInitialize and be kept.
        /// </summary>
        private bool _isLive = true;
        public override bool IsSystemDocument => true;

        protected override bool SideDocument_OnShow() => true;





        [ImportingConstructor]
        public ManagerVm(IInfrastructure infr)
        {
            Infr = infr;
            DisplayName = "Настройка профилей";
            _afterLoginPolicy = infr.DataContext.GetUserSettings().AfterLoginPolicy;

            ToggleAddDialogCommand = new RelayCommand(_ => ToggleAddDialog());

            // Checks run in order: empty name, a name the database rejects as already existing,
            // then a profile with no widgets; each failure shows a toast and inserts nothing.
            AddItemCommand = new RelayCommand(_ =>
            {
                if (string.IsNullOrEmpty(_newName))
                {
                    Infr.ToastService.ShowError(this, "Требуется указать наименование", true);
                    return;
                }

                if (!Infr.DbService.TestDbInsertUiProfile(_newName))
                {
                    Infr.ToastService.ShowError(this, "Профиль с таким наименованием уже существует", true);
                    return;
                }

                var sb = new StringBuilder();
                // System documents, this manager included, are left out of the serialized
                // environment, so GotWidgets reflects only user panels.
                using (var x = new EnvironmentSerializer { IgnoreSystemDocuments = true })
                {
                    x.SerializeToString(sb, "environment");
                    if (!x.GotWidgets)
                    {
                        Infr.ToastService.ShowError(
                            this,
                            "Для сохранения профиля добавьте хотя бы один виджет на панели",
                            true);
                        return;
                    }
                }

                var xml1 = sb.ToString();

                var dto = new DataServices.UiProfileDto
                {
                    Name = _newName,
                    IsDefault = false,
                    Xml1 = xml1,
                };

                // After the row is inserted, the new item is selected and the dialog is reset so
                // the next add starts empty.
                Infr.DbService.DbInsertUiProfile(dto);
                var item = new Item(this, dto);
                Items.Add(item);
                CurrentItem = item;
                NewName = string.Empty;
                IsAddDialogVisible = false;
            });

            ItemRemoveCommand = RelayCommand.Create<Item>(
                async item =>
                {
                    var confirmed = await GetRelevantModalService().ConfirmAsync(
                        $"Подтвердите удаление профиля \"{item.Name}\"",
                        "Удалить профиль");
                    if (!confirmed)
                        return;

                    // The row is deleted directly, and Save then writes the remaining items, which
                    // also commits any pending default-flag change.
                    Infr.DbService.DbDeleteUiProfile(item.Id);
                    Items.Remove(item);
                    Save();
                    // The selection falls back to the first item only when it is null; an emptied
                    // list leaves it null.
                    CurrentItem = CurrentItem ?? Items.FirstOrDefault();
                });

            ItemRenameCommand = RelayCommand.Create<Item>(
                async item =>
                {
                    var name = string.Empty;
                    var r = await GetRelevantModalService().TryPromptAsync(
                        result => name = result,
                        "Укажите новое наименование профиля",
                        "Переименовать профиль",
                        item.Name);

                    // A false result means the prompt was cancelled, and the item keeps its old
                    // name.
                    if (!r)
                        return;

                    item.Name = name;
                    Save();
                });

            ItemApplyCommand = RelayCommand.Create<Item>(
                async item =>
                {
                    var confirmed = await GetRelevantModalService().ConfirmAsync(
                        $"Подтвердите применение профиля \"{item.Name}\"",
                        "Применить профиль");
                    if (!confirmed)
                        return;
                    await Infr.LoadEnvironmentCoreAsync(item.Xml1, true, true, false);
                });

            SaveCommand = new RelayCommand(p => Save());

            GoBarsManagerCommand = new RelayCommand(p =>
            {
                Infr.Shell.ShowDocument(VarKeys.BarsManager);
            });

            ItemSelectForLoginCommand = RelayCommand.Create<Item>(item =>
            {
                // Matching is by reference, so exactly the chosen item becomes default; a null
                // argument would clear every flag.
                Items.ForEach(it => it.IsDefault = ReferenceEquals(it, item));
                IsModified = true;
            });

            ImportEnvironmentFromFileCommand = new RelayCommand(_ => Infr.ImportEnvironmentFromFile());
            ExportEnvironmentToFileCommand = new RelayCommand(_ => Infr.ExportEnvironmentToFile());
        }

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();
            // The view type is set explicitly instead of relying on Caliburn's name-based lookup.
            OverrideViewType(typeof(ManagerView));
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // If the loaded view does not implement the interface, _view stays null and
            // ToggleAddDialog simply skips the focus call.
            _view = view as IUiProfilesManagerView;
        }

        /// <summary>
        /// Returning the cached view lets the shell reuse the same control when the document is
        /// shown again.
        /// </summary>
        public override object GetView(object context = null) => _view ?? base.GetView(context);


        protected override void OnInitialize()
        {
            base.OnInitialize();
            if (!_isLive)
                LoadData();
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            if (_isLive)
                LoadData();
            RefreshView();
            // The flag is raised after loading and refresh, and OnDeactivate clears it first.
            Infr.InEditUiProfiles = true;
        }

        protected override void OnDeactivate(bool close)
        {
            Infr.InEditUiProfiles = false;
            // Saving must come before Items.Clear, because Save writes what is in Items; clearing
            // first would write nothing.
            if (IsModified)
                Save();

            if (_isLive)
            {
                Items.Clear();
            }

            base.OnDeactivate(close);
        }

        private void LoadData()
        {
            // The full list is built before clearing, so the bound collection sees one clear and
            // one range add. A null result from the database leaves it empty.
            var items = new List<Item>();
            var dtos = Infr.DbService.DbReadUiProfiles();

            if (dtos != null)
                dtos.ForEach(dto => items.Add(new Item(this, dto)));

            Items.Clear();
            Items.AddRange(items);
        }

        private void Save()
        {
            // Each item's editable data is written with one update per item. The user settings are
            // reassigned only when the policy differs, so with an unchanged policy
            // AssignUserSettings is not called.
            var dtos = new List<DataServices.UiProfileDto>();
            Items.ForEach(item => dtos.Add(item.ToDto()));
            foreach (var dto in dtos)
            {
                Infr.DbService.DbUpdateUiProfileEditableData(dto);
            }

            var s = Infr.DataContext.GetUserSettings();
            if (_afterLoginPolicy != s.AfterLoginPolicy)
            {
                s.AfterLoginPolicy = _afterLoginPolicy;
                Infr.DataContext.AssignUserSettings(s);
            }

            IsModified = false;
        }
    }
}
