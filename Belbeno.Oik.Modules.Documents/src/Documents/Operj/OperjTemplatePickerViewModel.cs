/*
 * A dialog, exported through MEF as a new instance per import, for choosing an active ОП ДС record
 * template. Templates are fetched from DbService when the view loads. TemplatesView wraps
 * Templates, filtering by the selected kind and a name substring and sorting by Name. Changing
 * either filter refreshes the view and clears the selection, so a template hidden by the new
 * filter can't stay selected. Select closes the dialog with true only while a template is
 * selected; Cancel closes it with false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using AppBaseNs;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj
{
    /// <summary>
    /// Вид типа шаблона на вкладке выбора: фильтр по типу записи.
    /// Kind == null — фильтр не применяется («Все»).
    /// </summary>
    public sealed class OperjTemplateKindFilter
    {
        public OperjBindingKind? Kind { get; init; }
        public string Label { get; init; }
    }

    /// <summary>
    /// ViewModel окна выбора шаблона записи ОП ДС.
    /// </summary>
    [Export(typeof(IOperjTemplatePicker))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class OperjTemplatePickerViewModel : Document, IOperjTemplatePicker
    {
        private readonly DbService _dbService;

        /// <summary>
        /// Возможные виды типа шаблона на вкладке выбора: «Все», затем типы записи журнала ОП ДС
        /// из <see cref="OperjBindingKind"/> (описание типа установлено через атрибут <c>DescriptionAttribute</c>).
        /// </summary>
        private static readonly IReadOnlyList<OperjTemplateKindFilter> AllKindFilters = new List<OperjTemplateKindFilter>
        {
            new() { Kind = null, Label = "Все шаблоны" },
            new() { Kind = OperjBindingKind.IncomingDocument, Label = OperjBindingKind.IncomingDocument.GetDescription() },
            new() { Kind = OperjBindingKind.OutgoingDocument, Label = OperjBindingKind.OutgoingDocument.GetDescription() },
            new() { Kind = OperjBindingKind.UserProtocol, Label = OperjBindingKind.UserProtocol.GetDescription() }
        };

        /// <summary>
        /// Being the default view of Templates, its filter and sort apply to any binding that uses
        /// the collection.
        /// </summary>
        public ICollectionView TemplatesView { get; }
        public IObservableCollection<OperjTemplate> Templates { get; } = new BindableCollection<OperjTemplate>();

        public IReadOnlyList<OperjTemplateKindFilter> KindFilters => AllKindFilters;

        /// <summary>
        /// Starts at the "Все шаблоны" entry, whose null Kind lets every kind through.
        /// </summary>
        private OperjTemplateKindFilter _selectedKindFilter = AllKindFilters[0];

        /// <summary>
        /// Backing field for FilterName; null or empty means no name filtering.
        /// </summary>
        private string _filterText;

        public string FilterName
        {
            get => _filterText;
            set
            {
                // An unchanged value returns early, so the view is not refreshed and the selection
                // is not cleared.
                if (_filterText == value) return;
                _filterText = value;
                OnFilterNameChanged();
                OnPropertyChanged();
            }
        }

        public OperjTemplateKindFilter SelectedKindFilter
        {
            get => _selectedKindFilter;
            set
            {
                // OperjTemplateKindFilter does not override Equals, so this compares instances,
                // which come from AllKindFilters.
                if (Equals(_selectedKindFilter, value)) return;
                _selectedKindFilter = value;
                OnPropertyChanged();
                // Refresh reruns DoFilterItemsView, which reads _selectedKindFilter, so the field
                // must be assigned first.
                TemplatesView?.Refresh();
                SelectedTemplate = null;
                NotifyOfPropertyChange(() => SelectedKindFilter);
            }
        }

        /// <summary>
        /// The FilterName setter calls this after storing the new text, so the refresh filters by
        /// the current value.
        /// </summary>
        public void OnFilterNameChanged()
        {
            TemplatesView?.Refresh();
            SelectedTemplate = null;
        }

        private OperjTemplate? _selectedTemplate;

        public OperjTemplate? SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                if (Equals(_selectedTemplate, value)) return;
                _selectedTemplate = value;
                // CanSelect is derived from SelectedTemplate, so its change is raised together
                // with it.
                OnPropertyChanged(nameof(CanSelect));
                OnPropertyChanged();
                NotifyOfPropertyChange(() => SelectedTemplate);
                NotifyOfPropertyChange(() => CanSelect);
            }
        }

        public bool CanSelect => SelectedTemplate != null;

        public override DialogOptions GetDialogOptions()
        {
            // CloseWhenEnter is turned off, so Enter does not close the dialog; closing goes
            // through Select or Cancel.
            return new DialogOptions(DialogHeaderType.OkClose, false) { CloseWhenEnter = false };
        }

        [ImportingConstructor]
        public OperjTemplatePickerViewModel(DbService dbService)
        {
            _dbService = dbService;
            DisplayName = "Выбор шаблона сообщения";

            // Filter and sort are set up in the constructor, before any templates are added.
            TemplatesView = CollectionViewSource.GetDefaultView(Templates);
            TemplatesView.Filter = DoFilterItemsView;
            TemplatesView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Loading waits until the view is loaded, not until the view model is constructed.
            LoadTemplates();
        }

        private bool DoFilterItemsView(object obj)
        {
            // Items that are not OperjTemplate are always hidden.
            if (obj is not OperjTemplate template)
                return false;

            // A null filter or a null Kind matches every template; otherwise BindingKind must
            // equal the selected Kind.
            var matchesKind = _selectedKindFilter?.Kind == null
                || template.BindingKind == _selectedKindFilter.Kind;
            // An empty name filter matches all; otherwise the template name must contain
            // FilterName, compared through ContainsIgnoreCase.
            var matchesName = string.IsNullOrEmpty(FilterName)
                || template.Name.ContainsIgnoreCase(FilterName);
            return matchesKind && matchesName;
        }

        /// <summary>
        /// async void, so errors cannot reach a caller. The catch reports errors from fetching or
        /// mapping as a toast containing the exception message.
        /// </summary>
        private async void LoadTemplates()
        {
            try
            {
                var result = await _dbService.GetOperjTemplates();
                // Each row is mapped to an entity, and only active templates are kept. The query
                // is deferred until AddRange enumerates it.
                var entities = result.Select(t => t.MapToEntity())
                                     .Where(t => t.IsActive);
                Templates.AddRange(entities);
            }
            catch (Exception ex)
            {
                ShowToastError($"Ошибка загрузки шаблонов: {ex.Message}");
            }
        }

        public void Select()
        {
            // Does nothing while no template is selected.
            if (CanSelect)
                TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
