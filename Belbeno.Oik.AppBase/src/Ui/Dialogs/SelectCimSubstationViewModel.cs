/*
 * Dialog view model for picking one substation from the CIM model held in the infrastructure data
 * context. SetOptions sets the button captions and reloads the list from the model. It then clears
 * the filter, which refreshes the view and selects the first visible substation, and finally
 * applies the default id if a loaded substation has it. Typing a filter runs a case-insensitive
 * name match through the collection's default view and moves the selection to the first match. OK
 * stays enabled only while a substation is selected, and confirming copies its Id into
 * SubstationId.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core;

#endregion

namespace AppBaseNs.Ui.Dialogs
{
	[Export(typeof (ISelectCimSubstation))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class SelectCimSubstationViewModel : DialogBase, ISelectCimSubstation
	{
		private readonly IInfrastructure _infr;
		private CimSubstationNode _selectedSubstation;
		private string _filterName;

		/// <summary>
		/// Only applied when a loaded substation has this id; otherwise the first filtered
		/// substation stays selected.
		/// </summary>
		private Guid? _defaultSubstationId;

		#region DialogBase

		public override DialogOptions GetDialogOptions()
		{
			return new DialogOptions(DialogHeaderType.NormalHeader) { CloseWhenEnter = true };
		}

		#endregion

		#region ViewModel Properties

		public IObservableCollection<CimSubstationNode> Substations { get; } = new BindableCollection<CimSubstationNode>();

		public ICollectionView SubstationsView { get; }

		public CimSubstationNode SelectedSubstation
		{
			get => _selectedSubstation;
			set
			{
				this.SetPropertyValue(ref _selectedSubstation, value);
				// CanDoOk is derived from the selection, so bindings must be told it changed.
				NotifyOfPropertyChange(() => CanDoOk);
			}
		}

		public string FilterName
		{
			get => _filterName;
			set
			{
				this.SetPropertyValue(ref _filterName, value);
				SubstationsView.Refresh();
				// Selection follows the filter: it becomes the first item passing the filter, or
				// null when nothing matches, which disables OK.
				SelectedSubstation = SubstationsView.Cast<CimSubstationNode>().FirstOrDefault();
			}
		}

		public Guid? SubstationId { get; private set; }

		#endregion

		#region Constructor

		[ImportingConstructor]
		public SelectCimSubstationViewModel(IInfrastructure infr)
		{
			_infr = infr;
			// Bindings to Substations share this default view, so the filter set here is the one
			// the list shows.
			SubstationsView = CollectionViewSource.GetDefaultView(Substations);
			SubstationsView.Filter = DoFilterItemsView;
		}

		#endregion

		#region ISelectCimSubstation Implementation

		public ISelectCimSubstation SetOptions(SelectCimSubstationOptions options)
		{
			OkButtonContent = options.OkButtonContent ?? "Выбрать подстанцию";
			CancelButtonContent = options.CancelButtonContent ?? "Отмена";
			_defaultSubstationId = options.DefaultSubstationId;

			// Clearing first keeps repeated SetOptions calls from duplicating entries.
			Substations.Clear();
			if (_infr.DataContext.CimModel != null)
			{
				Substations.AddRange(_infr.DataContext.CimModel.Substations.Values);
			}

			// Must run after loading, so the first substation gets selected, and before the
			// default is applied, which would otherwise be overwritten.
			FilterName = string.Empty;

			if (_defaultSubstationId.HasValue)
			{
				SetDefaultSubstation(_defaultSubstationId.Value);
			}
			
			return this;
		}

		#endregion
		#region Implementation
		
		private bool DoFilterItemsView(object obj)
		{
			if (obj is not CimSubstationNode substationNode) return false;
			return string.IsNullOrEmpty(FilterName) || substationNode.Name.ContainsIgnoreCase(FilterName);
		}

		private void SetDefaultSubstation(Guid substationId)
		{
			var selectedSubstation = Substations.FirstOrDefault(substation => substation.Id == substationId);
			if (selectedSubstation != null)
			{
				SelectedSubstation = selectedSubstation;
			}
		}

		#endregion
		#region DocumentBase Implementation

		public override void OnOkBegin()
		{
			// Captured before the base handler so callers can read the result after the dialog
			// closes.
			SubstationId = SelectedSubstation?.Id;
			base.OnOkBegin();
		}

		public bool CanDoOk => SelectedSubstation != null;

		#endregion
	}
}
