/*
 * Edits the settings of a group graph dialog: a caption, a power station, a chart time span, a
 * key/value parameter list and a list of rows. Each row holds an analog telemetry parameter and a
 * name. Callers load rows with ApplyItems and read them back with GetItems, which copies TmaStruct
 * unchanged and maps each row's SomeParam to the DTO Name. Each Item receives the editor's remove
 * and paste commands when it is built, so every row's buttons act on this editor's Items
 * collection.
 */
using Belbeno.Oik.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Tin.Core;
using Tin.Core.Commands;
using System.Windows;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Belbeno.Oik.Tm.Utils;

namespace AppBaseNs.Ui.Dialogs.GroupGraph
{
    /// <summary>
    /// Exported as NonShared, so each import gets a fresh editor with empty Items and Params.
    /// </summary>
    [Export(typeof(IGroupGraphSettingsEditor)), PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GroupGraphSettingsEditorViewModel : DialogBase, IGroupGraphSettingsEditor, IGroupGraphItemOwner
    {
        private GroupGraphSettingsEditorView _view;

        /// <summary>
        /// Reading returns a copy of Params, so edits to the returned list do not reach the editor.
        /// Writing appends the given entries and keeps the ones already there.
        /// </summary>
        public List<KeyValueParameter> ParamList
        {
            get => Params.ToList();
            set => Params.AddRange(value);
        }

        private string _widgetCaption;
        public string WidgetCaption
        {
            get => _widgetCaption;
            set => this.SetPropertyValue(ref _widgetCaption, value);
        }

        private string _powerStation;
        public string PowerStation
        {
            get => _powerStation;
            set => this.SetPropertyValue(ref _powerStation, value);
        }

        private ChartTimeSpan _chartTimeSpan;

        public ChartTimeSpan ChartTimeSpan
        {
            get => _chartTimeSpan;
            set => this.SetPropertyValue(ref _chartTimeSpan, value);
        }


        /// <summary>
        /// Lists ChartTimeSpan members for the range picker and leaves out any whose upper-cased
        /// display name contains one of the three fragments. The filter matches display text, so
        /// changing a member's display name changes whether it appears.
        /// </summary>
        public IEnumerable<EnumMemberViewModel> СhartRangeOptionsEnum =>
            EnumDataSource.FromType<ChartTimeSpan>().Where(it =>
                !it.DisplayName.ToUpper().Contains("7 ДНЕЙ") &&
                !it.DisplayName.ToUpper().Contains("3 ДНЯ") &&
                !it.DisplayName.ToUpper().Contains("МЕСЯЦ"));

        public System.Windows.Input.ICommand SaveAndExitCommand { get; }

        public System.Windows.Input.ICommand AddItemCommand { get; }
        public System.Windows.Input.ICommand ItemRemoveCommand { get; }
        public System.Windows.Input.ICommand ItemTagPasteCommand { get; }

        public BindableCollection<Item> Items { get; } = new BindableCollection<Item>();

        public BindableCollection<KeyValueParameter> Params { get; set; } = new BindableCollection<KeyValueParameter>();

        

        [ImportingConstructor]
        public GroupGraphSettingsEditorViewModel()
        {
            DisplayName = "Настройки документа для ОПРЧ";

            Width = 820;
            Height = 880;
            
            SaveAndExitCommand = new RelayCommand(p =>
            {
                DoOk();
            });

            AddItemCommand = new RelayCommand(p =>
            {
                // Opens a modal editor limited to analog parameters, and a cancel adds nothing.
                // The new row has a parameter but no name, so GetItems yields a null Name for it
                // until a name is entered.
                var tmaEditor = new EditableTma(TmaType.Analog);
                if (!tmaEditor.AddModal()) return;
                var item = new Item(this, new GroupGraphSettingsDto
                {
                    TmaStruct = tmaEditor.GetData()
                });
                Items.Add(item);
            });

            ItemRemoveCommand = RelayCommand.Create<Item>(item =>
            {
                Items.Remove(item);
            });

            ItemTagPasteCommand = RelayCommand.Create<Item>(item =>
            {
                // The can-execute check validates the clipboard text, and the text is parsed again
                // here. If the parse fails, for example because the clipboard changed after the
                // check, the row stays as it was.
                if (!TmaStruct.TryParse(TmaType.Analog, Clipboard.GetText(), out var tmaStruct)) return;
                item.TmaStruct = tmaStruct;
                item.Refresh();
            }, _ => Clipboard.ContainsText() && TmaStruct.ValidateText(TmaType.Analog, Clipboard.GetText()));
        }

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();
            OverrideViewType(typeof(GroupGraphSettingsEditorView));
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            _view = view as GroupGraphSettingsEditorView;
        }

        /// <summary>
        /// Returns the view captured in OnViewLoaded. Before loading, or when the loaded view is
        /// not a GroupGraphSettingsEditorView, it falls back to the base lookup.
        /// </summary>
        public override object GetView(object context = null) => _view ?? base.GetView(context);

        protected override void OnActivate()
        {
            base.OnActivate();
            RefreshView();
        }

        public void ApplyItems(IReadOnlyCollection<GroupGraphSettingsDto> dtoCollection)
        {
            var list = new List<Item>();
            // A null collection gives an empty list, so Items ends up cleared. The list is built
            // before Items is touched, so an exception while creating a row leaves the previous
            // rows in place.
            dtoCollection?.ForEach(dto => list.Add(new Item(this, dto)));

            Items.Clear();
            Items.AddRange(list);
        }

        public GroupGraphSettingsDto[] GetItems() =>
            Items.Select(it => new GroupGraphSettingsDto { TmaStruct = it.TmaStruct, Name = it.SomeParam }).ToArray();
    }

    /// <summary>
    /// One row of the editor; it shares the owner's remove and paste commands so every row runs the
    /// same logic.
    /// </summary>
    /// <summary>The editor a row takes its commands from (either generation of the editor).</summary>
    interface IGroupGraphItemOwner
    {
        System.Windows.Input.ICommand ItemRemoveCommand { get; }
        System.Windows.Input.ICommand ItemTagPasteCommand { get; }
    }

    class Item : ModelBase
    {
        private readonly IGroupGraphItemOwner _owner;

        private TmaStruct _tmaStruct;

        [Display(Name = "Телепараметр")]
        public TmaStruct TmaStruct
        {
            get => _tmaStruct;
            set => SetPropertyValue(ref _tmaStruct, value);
        }

        private string _someParam;

        [Display(Name = "Наименование")]
        public string SomeParam
        {
            get => _someParam;
            set => SetPropertyValue(ref _someParam, value);
        }

        public System.Windows.Input.ICommand RemoveCommand { get; }
        public System.Windows.Input.ICommand TagPasteCommand { get; }

        public Item(IGroupGraphItemOwner owner, GroupGraphSettingsDto dto)
        {
            // Notifications stay off while the fields are filled and are switched back on at the
            // end, so building a row raises no property-change events.
            this.IsNotifying = false;

            _owner = owner;

            if (dto != null)
            {
                _tmaStruct = dto.TmaStruct;
                _someParam = dto.Name;
            }

            RemoveCommand = owner.ItemRemoveCommand;
            TagPasteCommand = owner.ItemTagPasteCommand;

            this.IsNotifying = true;
        }
    }
}
