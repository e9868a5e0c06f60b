/*
 * Side-panel document catalog that loads every document from the database service and gives each
 * one an automatic tag built from its document type. It filters the list by a name fragment and a
 * set of selected tags. Loading starts in the constructor; the filtered view is built on the first
 * polling activation, which also preselects an auto tag matching the hosting document. Each filter
 * change refreshes the view and then recomputes which tags remain visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using AutoMapper;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Utils;
using AppBaseNs;
using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.ShellServices;
using AppBaseNs.UiServices;

namespace Belbeno.Oik.Modules.Documents.Documents.DocumentsSideCatalog
{
	[RegularDocument(FactoryId = 703, FactoryName = "Каталог документов", DocumentType = typeof(IDocumentsSideCatalog))]
	[Export(typeof(IDocumentsSideCatalog))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class DocumentsSideCatalogViewModel : Document, IDocumentsSideCatalog
	{ private readonly IInfrastructure _infr;
		private readonly IShell _shell;
		private readonly DbService _dbService;
		
		public override PollingStartApproach PollingStartApproach => PollingStartApproach.ManualOnly;

		private ICollectionView _catalogView;
		public ICollectionView CatalogView
		{
			get => _catalogView;
			private set
			{
				if (Equals(_catalogView, value))
				{
					return;
				}

				_catalogView = value;
				OnPropertyChanged();
			}
		}

		public IObservableCollection<XxxDocumentItem> Catalog { get; } = new BindableCollection<XxxDocumentItem>();

		public IObservableCollection<XxxDocumentTag> FilterTags { get; } = new BindableCollection<XxxDocumentTag>();

		public IObservableCollection<XxxDocumentTag> CustomTags { get; } = new BindableCollection<XxxDocumentTag>();

		public IObservableCollection<XxxDocumentTag> AutoTags { get; } = new BindableCollection<XxxDocumentTag>();
		
		
		[ImportingConstructor]
		public DocumentsSideCatalogViewModel(
			IInfrastructure infr, 
			IShell shell,
			DbService dbService
			)
		{
			_infr = infr;
			_shell = shell;
			_dbService = dbService;
			
			DisplayName = "Каталог документов";

			// Catalog may still be empty when OnPollingActivated builds the view; the view wraps
			// this same collection, so later items appear in it.
			PopulateCatalogAndTags();
		}
		

		/// <summary>
		/// async void: called from the constructor, so loading finishes after construction and any
		/// exception is shown as a toast instead of reaching the caller.
		/// </summary>
		private async void PopulateCatalogAndTags()
		{
			try
			{
				var autoMapper = _infr.Mapper;
			
				var dtos = await _dbService.GetDocumentsCatalog();
				var mapped = autoMapper.Map<List<XxxDocumentItem>>(dtos);

				// Each document gets one auto tag; each repeat of a document type raises the
				// stored tag's popularity once, and SortAutoTags below relies on these final
				// counts.
				foreach (var item in mapped)
				{
					SetAutoTagsToDocument(item);
				}

				Catalog.Clear();
				Catalog.AddRange(mapped);
				SortAutoTags();
			
				CustomTags.Clear();
				// The user's tag-order setting is passed to the service for custom tags, while
				// auto tags are ordered locally by SortAutoTags.
				CustomTags.AddRange((await _dbService.GetAllDocumentTags(_infr.DataContext.GetUserSettings().DocumentsTagsOrder))
					.Select(XxxDocumentTag.CreateCustom));
			}
			catch (Exception e) { ShowToastError(e.Message); }
		}

		protected override void OnPollingActivated(bool isFirst)
		{
			if (isFirst)
			{
				// GetDefaultView returns the shared default view of Catalog, so this Filter
				// applies to every binding that uses that default view.
				CatalogView = CollectionViewSource.GetDefaultView(Catalog);
				CatalogView.Filter = DoFilterCatalogView;

				SetAutoTagBasedOnOwner();
			}
		}
		
		private void SetAutoTagBasedOnOwner()
		{
			if (!TryGetOwnerDocument(out Document ownerDocument))
			{
				return;
			}

			DocumentType? docType = null;

			// Maps the owner's factory id to a document type; 703 is this catalog's own id. A null
			// FactoryId, an unlisted id, or 703 or 704 leaves the filter untouched. An owner with
			// id 100, for example, preselects the AccountInvoice auto tag.
			switch (ownerDocument.FactoryId?.UInt32Value)
			{
				case 703:
				case 704:
					return;

				case 100:
					docType = DocumentType.AccountInvoice;
					break;

				case 119:
					docType = DocumentType.AccountInvoiceFNS;
					break;
					
					
				case 111:
					docType = DocumentType.IncomingPaymentOrder;
					break;

				case 705:
					docType = DocumentType.OutgoingPaymentOrder;
					break;

					
				case 410:
					docType = DocumentType.PriceList;
					break;

				case 702:
					docType = DocumentType.InventoryReport;
					break;

				case 701:
					docType = DocumentType.RejectionCertificate;
					break;

				case 706:
					docType = DocumentType.ActReconciliation;
					break;

				default:
					return;
					
				case 707:
					docType = DocumentType.KF7;
					break;
			}

			// docType.Value cannot throw here, because every case that reaches this line has
			// assigned it.
			var autoTag = XxxDocumentTag.CreateAuto(Belbeno.Oik.Tm.Utils.EnumExtensions.GetDescription(docType.Value));
			AddTagToFilter(autoTag);
		}

		/// <summary>
		/// The owner is the grandparent: Parent must be a SideScreen whose own Parent is a
		/// Document; any other hosting yields false and null.
		/// </summary>
		private bool TryGetOwnerDocument(out Document ownerDocument)
		{
			if (Parent is SideScreen ss &&
				ss.Parent is Document doc)
			{
				ownerDocument = doc;
				return true;
			}

			ownerDocument = null;
			return false;
		}

		public void OpenDocument(XxxDocumentItem document)
		{
			if (_shell.IsAlternativeModifierOn())
			{
				OpenDocumentInLocation(DocumentOpenLocation.NewTab, document);
				return;
			}

			OpenDocumentInLocation(DocumentOpenLocation.ThisTab, document);
		}

		public async void OpenDocumentInLocation(DocumentOpenLocation location, XxxDocumentItem document)
		{
			switch (location)
			{
				case DocumentOpenLocation.NewTab:
					await _shell.TryOpenDocument(DocumentOpenOptions.NewTab(), document.Id, document.DocType);
					break;

				case DocumentOpenLocation.ThisTab:
					// When an owner exists, the document opens in the owner's workspace holder
					// rather than in the side panel's own; the overview case below picks the modal
					// service the same way.
					var workspaceHolder = TryGetOwnerDocument(out Document doc)
						? doc.TryGetWorkspaceHolder()
						: TryGetWorkspaceHolder();

					await _shell.TryOpenDocument(DocumentOpenOptions.ThisTab(workspaceHolder), document.Id, document.DocType);
					break;

				case DocumentOpenLocation.UniqueTab:
					await _shell.TryOpenDocument(DocumentOpenOptions.UniqueTab(), document.Id, document.DocType);
					break;

				case DocumentOpenLocation.Overview:
					var modalService = TryGetOwnerDocument(out Document doc2)
						? doc2.GetRelevantModalService()
						: GetRelevantModalService();

					await _shell.TryOpenDocument(DocumentOpenOptions.Overview(modalService), document.Id, document.DocType);
					break;
			}
		}

		private string _filterName;
		public string FilterName
		{
			get => _filterName;
			set
			{
				if (string.Equals(_filterName, value, StringComparison.Ordinal))
				{
					return;
				}

				// HasAnyFilter is computed and has no backing field, so its change is raised by
				// hand here and again in ToggleTagsVisibility.
				_filterName = value;
				OnPropertyChanged(nameof(HasAnyFilter));
				OnFilterNameChanged();
				OnPropertyChanged();
			}
		}

		public bool HasAnyFilter => !string.IsNullOrEmpty(FilterName) || FilterTags.Count > 0;

		private bool DoFilterCatalogView(object obj)
		{
			if (obj is not XxxDocumentItem document)
			{
				return false;
			}

			var nameSuits = string.IsNullOrEmpty(FilterName) || document.Name.ContainsIgnoreCase(FilterName);
			var tagsSuit  = document.Tags.ContainsAllTags(FilterTags);

			return nameSuits && tagsSuit;
		}

		private void RefreshCatalogView()
		{
			CatalogView?.Refresh();
			// Tag visibility depends on which documents pass the filter, so it is recomputed after
			// every refresh.
			ToggleTagsVisibility();
		}

		public void OnFilterNameChanged()
		{
			RefreshCatalogView();
		}

		public void AddTagToFilter(XxxDocumentTag tag)
		{
			if (FilterTags.ContainsTag(tag))
			{
				return;
			}

			FilterTags.Add(tag);
			RefreshCatalogView();
		}

		public void RemoveTagFromFilter(XxxDocumentTag tag)
		{
			FilterTags.Remove(tag);
			RefreshCatalogView();
		}

		private void SetAutoTagsToDocument(XxxDocumentItem document)
		{
			var autoTag = XxxDocumentTag.CreateAuto(document.DocType.GetDescription());
			AddAutoTagToDocument(document, autoTag);
		}

		private void AddAutoTagToDocument(XxxDocumentItem document, XxxDocumentTag tag)
		{
			document.Tags.Add(tag);
			AddTagToAllAutoIfNeeded(tag);
		}

		private void AddTagToAllAutoIfNeeded(XxxDocumentTag tag)
		{
			if (AutoTags.ContainsTag(tag))
			{
				// If IndexOf returns -1, ElementAtOrDefault yields null and nothing is
				// incremented; the count rises on the stored tag, not on the new instance just
				// attached.
				AutoTags.ElementAtOrDefault(AutoTags.IndexOf(tag))?.IncreasePopularity();
				return;
			}

			AutoTags.Add(tag);
		}

		private void SortAutoTags()
		{
			// Copies the tags before Clear so they can be re-added in the new order.
			var list = new List<XxxDocumentTag>(AutoTags);
			AutoTags.Clear();

			// ByMostUsed orders by descending Popularity; every other setting orders
			// alphabetically by Name.
			if (_infr.DataContext.GetUserSettings().DocumentsTagsOrder == SettingsDocumentsTagsOrder.ByMostUsed)
			{
				AutoTags.AddRange(list.OrderByDescending(t => t.Popularity));
			}
			else
			{
				AutoTags.AddRange(list.OrderBy(t => t.Name));
			}
		}

		private void ToggleTagsVisibility()
		{
			// Collection notifications are paused during the update, and Refresh below then raises
			// one reset per collection.
			CustomTags.IsNotifying = false;
			AutoTags.IsNotifying = false;

			if (!HasAnyFilter || CatalogView == null)
			{
				CustomTags.ForEach(t => t.IsVisible = true);
				AutoTags.ForEach(t => t.IsVisible = true);
			}
			else
			{
				// Enumerating the view yields only the documents that pass the filter. A tag stays
				// visible if some such document carries it and it is not already selected, so a
				// selected tag hides while its neighbours stay.
				var currentTags = CatalogView.Cast<XxxDocumentItem>()
					.SelectMany(i => i.Tags).Distinct().ToList();

				CustomTags.ForEach(t =>
				{
					t.IsVisible = currentTags.ContainsTag(t) && !FilterTags.ContainsTag(t);
				});

				AutoTags.ForEach(t =>
				{
					t.IsVisible = currentTags.ContainsTag(t) && !FilterTags.ContainsTag(t);
				});
			}

			CustomTags.IsNotifying = true;
			AutoTags.IsNotifying = true;

			CustomTags.Refresh();
			AutoTags.Refresh();

			// Raised last so HasAnyFilter also reflects FilterTags changes coming from
			// AddTagToFilter and RemoveTagFromFilter.
			NotifyOfPropertyChange(() => HasAnyFilter);
		}
	}
}
