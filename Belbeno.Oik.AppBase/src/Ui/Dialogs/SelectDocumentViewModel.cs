/*
 * A dialog view model lets the user pick one document from a list and, when asked, a binding type.
 * SetOptions fills the list and resets the name filter, which refreshes the filtered view and
 * selects its first visible document. It then applies any default id. Typing into FilterName
 * narrows the view and moves the selection to the first remaining match. On OK, the chosen
 * document id and binding type are copied into ValueId and ValueBindingType.
 */
#region

using Belbeno.Oik.Tm.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core;
using static Belbeno.Oik.Tm.Interfaces.TobBindingType;

#endregion

namespace AppBaseNs.Ui.Dialogs
{
	/// <summary>
	/// NonShared gives every import a fresh instance, so no list, filter or selection carries over
	/// between dialogs.
	/// </summary>
	[Export(typeof (ISelectDocument))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class SelectDocumentViewModel : DialogBase, ISelectDocument
	{
		private DocumentDto _selectedDocument;
		private DocumentBindingType _selectedBindingType;
		private bool _isBindingTypeVisible;
		private string _filterName;

		#region DialogBase

		public override DialogOptions GetDialogOptions()
		{
			return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenEnter = true };
		}

		#endregion

		#region ViewModel Properties

		public Guid ValueId { get; private set; }
		public TobBindingType ValueBindingType { get; private set; }

		public IObservableCollection<DocumentDto> Documents { get; } = new BindableCollection<DocumentDto>();

		/// <summary>
		/// This is the collection's default view, so its filter also applies to any control bound
		/// directly to Documents.
		/// </summary>
		public ICollectionView DocumentsView { get; }

		public DocumentDto SelectedDocument
		{
			get => _selectedDocument;
			set
			{
				this.SetPropertyValue(ref _selectedDocument, value);
				// CanDoOk depends on SelectedDocument, so it has to be re-announced here for the
				// OK button to enable or disable.
				NotifyOfPropertyChange(() => CanDoOk);
			}
		}

		public DocumentBindingType SelectedBindingType
		{
			get => _selectedBindingType;
			set
			{
				this.SetPropertyValue(ref _selectedBindingType, value);
			}
		}

		public bool IsBindingTypeVisible
		{
			get => _isBindingTypeVisible;
			set
			{
				this.SetPropertyValue(ref _isBindingTypeVisible, value);
			}
		}

		public string FilterName
		{
			get => _filterName;
			set
			{
				this.SetPropertyValue(ref _filterName, value);
				// Refresh reruns DoFilterItemsView over every document. The next line selects the
				// first survivor, or null when nothing matches, which disables OK. For example,
				// with documents Alpha and Beta and the filter "et", only Beta remains and becomes
				// selected.
				DocumentsView.Refresh();
				SelectedDocument = DocumentsView.Cast<DocumentDto>().FirstOrDefault();
			}
		}
		#endregion

		#region Constructor

		public SelectDocumentViewModel()
		{
			// The view must exist before SetOptions runs, because setting FilterName calls Refresh
			// on it.
			DocumentsView = CollectionViewSource.GetDefaultView(Documents);
			DocumentsView.Filter = DoFilterItemsView;
		}

		#endregion

		#region ISelectDocument Implementation

		public ISelectDocument SetOptions(SelectDocumentOptions options)
		{
			Content = options.Content;
			OkButtonContent = options.OkButtonContent ?? "ОК";
			CancelButtonContent = options.CancelButtonContent ?? "Отмена";
			
			Documents.Clear();
			Documents.AddRange(options.Documents);
			// FilterName below replaces this selection with the first visible document anyway.
			SelectedDocument = Documents.ElementAtOrDefault(0);

			// An empty filter lets every document through DoFilterItemsView, so the whole list is
			// visible.
			FilterName = string.Empty;
			if (options.RequiresBindingType)
			{
				IsBindingTypeVisible = true;
				// The binding type defaults to the first entry in PossibleBindingTypes.
				SelectedBindingType = PossibleBindingTypes.ElementAtOrDefault(0);
			}
			else
			{
				IsBindingTypeVisible = false;
				// Null makes OnOkBegin report None.
				SelectedBindingType = null;
			}

			// Guid.Empty means no default, so the first document stays selected.
			if (options.DefaultValueId != Guid.Empty)
			{
				SetDefaultValueId(options.DefaultValueId);
			}

			return this;
		}

		#endregion

		#region Bindings

		public class DocumentBindingType
		{
			public TobBindingType Type { get; }
			public string Description { get; }

			public DocumentBindingType(TobBindingType type)
			{
				Type = type;
				// The description is read once here and then shown unchanged.
				Description = type.GetDescription();
			}
		}

		/// <summary>
		/// This is the order of the choices shown, and its first entry is the default when a
		/// binding type is required.
		/// </summary>
		public List<DocumentBindingType> PossibleBindingTypes { get; } = new()
            {
				new DocumentBindingType(DocumentTech),
				new DocumentBindingType(DocumentOperLock),
				new DocumentBindingType(DocumentGroundOperLock),
				new DocumentBindingType(DocumentRelayProtection),
				new DocumentBindingType(DocumentForContextMenu),
				new DocumentBindingType(DocumentForClickThisTab),
				new DocumentBindingType(DocumentForClickNewTab),
				new DocumentBindingType(DocumentForClickUniqueTab),
				new DocumentBindingType(DocumentForClickOverview),
				new DocumentBindingType(DocumentForTmTagWindow),
            };

		#endregion

		#region Implementation

		private void SetDefaultValueId(Guid valueId)
		{
			// If several documents share the id, the first one wins. An id not in the list leaves
			// the current selection as it was.
			var selectedDocument = Documents.FirstOrDefault(i => i.Id == valueId);
			if (selectedDocument != null)
			{
				SelectedDocument = selectedDocument;
			}
		}

		private bool DoFilterItemsView(object obj)
		{
			// Items that are not DocumentDto are hidden from the view.
			if (obj is not DocumentDto documentDto) return false;
			return string.IsNullOrEmpty(FilterName) || documentDto.Name.ContainsIgnoreCase(FilterName);
		}

		#endregion

		#region DocumentBase Implementation

		/// <summary>
		/// OK is refused while no document is selected, even if the command was triggered.
		/// </summary>
		protected override bool ValidateOk()
		{
			if (SelectedDocument == null)
			{
				return false;
			}
			// The base checks run only once a document is selected.
			return base.ValidateOk();
		}

		public override void OnOkBegin()
        {
			// If nothing is selected, the results are Guid.Empty and None rather than null.
			ValueId = SelectedDocument?.Id ?? Guid.Empty;
			ValueBindingType = SelectedBindingType?.Type ?? None;
            base.OnOkBegin();
        }

		/// <summary>
		/// This mirrors the null check in ValidateOk, so the button state and the validation agree.
		/// </summary>
		public bool CanDoOk => SelectedDocument != null;

		#endregion
	}
}
