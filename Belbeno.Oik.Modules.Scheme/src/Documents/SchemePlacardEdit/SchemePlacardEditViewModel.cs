/*
 * Backs the dialog that edits an existing placard's scale, position, index and comment, while the
 * placard's type stays fixed. SetInput copies the placard's values into the editable properties,
 * matching scale and position against the option lists built in the constructor. EditPlacard
 * validates the edited index with SchemePlacardsService and closes with a true result on success
 * or on a confirmed non-unique-index warning. The editable values live in this view model, not on
 * the Placard passed in.
 */
using System.Linq;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Modules.Scheme.Model;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardEdit
{
	[Export(typeof(ISchemePlacardEdit)), PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed partial class SchemePlacardEditViewModel : Document, ISchemePlacardEdit
	{
		public override DialogOptions GetDialogOptions()
			=> SchemeDialogOptions.PlacardControl;

		readonly SchemePlacardsService _schemePlacardsService;

		#region Properties

		/// <summary>
		/// The placard supplied through SetInput; its Type and original Index feed validation.
		/// </summary>
		public Placard Placard
		{
			get => placard;
			private set
			{
				if (Equals(placard, value))
					return;
				placard = value;
				OnPropertyChanged(() => CanEditPlacard);
				OnPropertyChanged(() => Placard);
			}
		}
		Placard placard;

		public IObservableCollection<PlacardScaleOption> PlacardScales { get; }
		public PlacardScaleOption PlacardScaleSelected
		{
			get => placardScale;
			set
			{
				if (Equals(placardScale, value))
					return;
				placardScale = value;
				OnPropertyChanged(() => CanEditPlacard);
				OnPropertyChanged(() => PlacardScaleSelected);
			}
		}
		PlacardScaleOption placardScale;

		public IObservableCollection<PlacardPositionOption> PlacardPositions { get; }
		public PlacardPositionOption PlacardPositionSelected
		{
			get => placardPosition;
			set
			{
				if (Equals(placardPosition, value))
					return;
				placardPosition = value;
				OnPropertyChanged(() => CanEditPlacard);
				OnPropertyChanged(() => PlacardPositionSelected);
			}
		}
		PlacardPositionOption placardPosition;

		public int? PlacardIndex
		{
			get => placardIndex;
			set
			{
				if (Nullable.Equals(placardIndex, value))
					return;
				placardIndex = value;
				OnPropertyChanged(() => CanEditPlacard);
				OnPropertyChanged(() => PlacardIndex);
			}
		}
		int? placardIndex;

		public string PlacardComment
		{
			get => placardComment;
			set
			{
				if (String.Equals(placardComment, value, StringComparison.Ordinal))
					return;
				placardComment = value;
				OnPropertyChanged(() => CanEditPlacard);
				OnPropertyChanged(() => PlacardComment);
			}
		}
		string placardComment;

		#endregion

		#region Constructors

		[ImportingConstructor]
		public SchemePlacardEditViewModel(SchemePlacardsService schemePlacardsService)
		{
			_schemePlacardsService = schemePlacardsService;
			PlacardScales = new BindableCollection<PlacardScaleOption>(PlacardScaleOption.CreateCollection());
			PlacardPositions = new BindableCollection<PlacardPositionOption>(PlacardPositionOption.CreateCollection());
		}

		#endregion

		/// <summary>
		/// Must be called before EditPlacard, which reads Placard.Type and would throw on a null
		/// Placard. Returns this so it can be chained onto the import.
		/// </summary>
		public ISchemePlacardEdit SetInput(Placard placard)
		{
			Placard = placard;
			// Exact float matching: a placard scale missing from the option list leaves the
			// selection null, and EditPlacard then returns without validating.
			PlacardScaleSelected = PlacardScales.SingleOrDefault(x => x.Scale.Equals(Placard.Scale));
			PlacardPositionSelected = PlacardPositions.SingleOrDefault(x => x.Position == Placard.Position);
			PlacardIndex = Placard.Index;
			PlacardComment = Placard.Comment;
			return this;
		}

		/// <summary>
		/// Scale and position are checked before validating because a failed match in SetInput
		/// leaves them null.
		/// </summary>
		public async void EditPlacard()
		{
			if (PlacardScaleSelected == null || PlacardPositionSelected == null)
				return;

			// The placard's stored Index is passed alongside the edited PlacardIndex, so the
			// service receives both the old and the new value.
			var validationResult = await _schemePlacardsService.ValidatePlacard(Placard.Type.Id, Placard.Type.Action,
				PlacardIndex, Placard.Index);
			switch (validationResult)
			{
				case SchemePlacardValidationResult.Ok:
					TryClose(true);
					break;
				case SchemePlacardValidationResult.NonUniqueIndexWarning:
					if (await GetRelevantModalService().ConfirmAsync(validationResult.GetDescription(), "Всё равно установить"))
						TryClose(true);
					break;
				// Any other result shows its description and keeps the dialog open.
				default:
					await GetRelevantModalService().AlertAsync(validationResult.GetDescription());
					break;
			}
		}

		public void Cancel()
		{
			TryClose(false);
		}
	}
}
