/*
 * Backs a dialog that edits a list of analog telemetry items for a group graph, along with a
 * caption, a station text, a chart time span and a parameter list. A caller loads items with
 * ApplyItems, which wraps each dto in an Item owned by this editor. It reads them back with
 * GetItems, which turns each Item into a new dto. The add, remove and paste commands change Items
 * in place, and the save command calls DoOk. The view type is switched to
 * GroupGraphSettingsEditorView when the base is created, and the loaded view is cached for
 * GetView.
 */
using Belbeno.Oik.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.Resources;
using Caliburn.Micro;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Utils;
using Serilog;
using Telerik.Windows.Data;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Dialogs.GroupGraph
{
    [Export(typeof(IGroupGraphSettingsEditor))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class GroupGraphSettingsEditor : DialogBase, IGroupGraphSettingsEditor, IGroupGraphItemOwner
    {
        /// <summary>
        /// Holds the loaded view only if it is a GroupGraphSettingsEditorView. Otherwise it stays
        /// null and GetView falls back to the base class.
        /// </summary>
        private GroupGraphSettingsEditorView _view;
        private string _widgetCaption;
        private string _powerStation;
        private ChartTimeSpan _chartTimeSpan;

        /// <summary>
        /// The getter returns a new list copied from Params, so edits to that list do not reach
        /// Params. The setter appends to Params instead of replacing it, so setting it twice keeps
        /// both sets of entries.
        /// </summary>
        public List<KeyValueParameter> ParamList
        {
            get => Params.ToList();
            set => Params.AddRange(value);
        }

        public string WidgetCaption
        {
            get => _widgetCaption;
            set => this.SetPropertyValue(ref _widgetCaption, value);
        }

        public string PowerStation
        {
            get => _powerStation;
            set => this.SetPropertyValue(ref _powerStation, value);
        }

        public ChartTimeSpan ChartTimeSpan
        {
            get => _chartTimeSpan;
            set => this.SetPropertyValue(ref _chartTimeSpan, value);
        }

        /// <summary>
        /// Offers every ChartTimeSpan member except those whose upper-cased display name contains
        /// one of the three fragments below, so those spans cannot be picked in this dialog.
        /// </summary>
        public IEnumerable<EnumMemberViewModel> СhartRangeOptionsEnum => EnumDataSource.FromType<ChartTimeSpan>().Where(it => 
            !it.DisplayName.ToUpper().Contains("7 ДНЕЙ") &&
            !it.DisplayName.ToUpper().Contains("3 ДНЯ") &&
            !it.DisplayName.ToUpper().Contains("МЕСЯЦ")
            );

        public BindableCollection<Item> Items { get; } = new BindableCollection<Item>();

        public BindableCollection<KeyValueParameter> Params { get; set; } = new BindableCollection<KeyValueParameter>();

        public ICommand SaveAndExitCommand { get; }

        public ICommand AddItemCommand { get; }

        public ICommand ItemRemoveCommand { get; }

        public ICommand ItemTagPasteCommand { get; }

        [ImportingConstructor]
        public GroupGraphSettingsEditor()
        {
            DisplayName = "Настройки документа для ОПРЧ";
            
            Width = 820;
            Height = 880;
            
            SaveAndExitCommand = new RelayCommand(_ =>
            {
                DoOk();
            });

            AddItemCommand = new RelayCommand(_ =>
            {
                var tma = new EditableTma(TmaType.Analog, false);
                // If AddModal returns false, nothing is added. Otherwise the entered data becomes
                // the TmaStruct of a fresh dto, which is wrapped in a new Item.
                if (!tma.AddModal(null)) return;

                var item = new Item(this, new GroupGraphSettingsDto{ TmaStruct = tma.GetData() });
                Items.Add(item);
            });

            ItemRemoveCommand = RelayCommand.Create<Item>((item) =>
            {
                Items.Remove(item);
            });

            ItemTagPasteCommand = RelayCommand.Create<Item>((item) =>
            {
                // The clipboard is parsed again here because its text may change after the
                // can-execute check below has passed. If the parse fails, the item is left as it
                // was.
                if (!TmaStruct.TryParse(TmaType.Analog, System.Windows.Clipboard.GetText(), out var tm)) return;
                item.TmaStruct = tm;
                item.Refresh();
            }, _ => System.Windows.Clipboard.ContainsText() && TmaStruct.ValidateText(TmaType.Analog, System.Windows.Clipboard.GetText()));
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

        public override object GetView(object context = null)
        {
            return _view ?? base.GetView(context);
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            RefreshView();
        }

        /// <summary>
        /// Items is cleared only after every Item has been built, so an exception while building
        /// leaves the old list intact. A null collection results in an empty Items list.
        /// </summary>
        public void ApplyItems(IReadOnlyCollection<GroupGraphSettingsDto> dtoCollection)
        {
            var itemList = new List<Item>();
            
            dtoCollection?.ForEach((dto) =>
            {
                var item = new Item(this, dto);
                itemList.Add(item);
            });
            
            Items.Clear();
            Items.AddRange(itemList);
        }
        
        public GroupGraphSettingsDto[] GetItems()
        {
            // Each Item becomes a new dto carrying its TmaStruct, with Name taken from SomeParam.
            return Items.Select(it => new GroupGraphSettingsDto
            {
                TmaStruct = it.TmaStruct,
                Name = it.SomeParam,
            }).ToArray();
        }
    }
}
