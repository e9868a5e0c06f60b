/*
 * Backs the dialog that collects a new placard's type, scale, position, optional index and
 * comment. The constructor fills the option lists and presets scale 1.0 and the Aside position.
 * Callers can then chain the fluent setters to fix the type, or to lock type, scale and position
 * for ground permits and hide those pickers, and to filter which types are shown. AddPlacard asks
 * SchemePlacardsService to validate the type and index, and closes with a true result only when
 * validation passes or the user confirms a non-unique-index warning.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Utils;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Scheme.Model;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardAdd
{
	/// <summary>
	/// NonShared makes each MEF import of ISchemePlacardAdd a fresh instance, so selections from
	/// one dialog never carry over into the next.
	/// </summary>
	[Export(typeof(ISchemePlacardAdd)), PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class SchemePlacardAddViewModel : Document, ISchemePlacardAdd
	{
		public override DialogOptions GetDialogOptions()
			=> SchemeDialogOptions.PlacardControl;

		readonly SchemePlacardsService _schemePlacardsService;

		#region Properties

		public IObservableCollection<PlacardTypeOption> PlacardTypes { get; }
		public PlacardTypeOption PlacardTypeSelected
		{
			get => placardType;
			set
			{
				if (Equals(placardType, value))
					return;
				placardType = value;
				// Raising CanAddPlacard lets Caliburn.Micro re-evaluate the guard of the
				// AddPlacard action each time a selection changes.
				OnPropertyChanged(() => CanAddPlacard);
				OnPropertyChanged(() => PlacardTypeSelected);
			}
		}
		PlacardTypeOption placardType;

		public IObservableCollection<PlacardScaleOption> PlacardScales { get; }
		public PlacardScaleOption PlacardScaleSelected
		{
			get => placardScale;
			set
			{
				if (Equals(placardScale, value))
					return;
				placardScale = value;
				OnPropertyChanged(() => CanAddPlacard);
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
				OnPropertyChanged(() => CanAddPlacard);
				OnPropertyChanged(() => PlacardPositionSelected);
			}
		}
		PlacardPositionOption placardPosition;

		/// <summary>
		/// Index and comment do not affect CanAddPlacard; the index is checked only by the service
		/// inside AddPlacard, and null is passed through unchanged.
		/// </summary>
		public int? PlacardIndex
		{
			get => placardIndex;
			set
			{
				if (Nullable.Equals(placardIndex, value))
					return;
				placardIndex = value;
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
				OnPropertyChanged(() => PlacardComment);
			}
		}
		string placardComment;

		public bool IsPlacardTypesVisible
		{
			get => isPlacardTypesVisible;
			private set
			{
				if (isPlacardTypesVisible == value)
					return;
				isPlacardTypesVisible = value;
				OnPropertyChanged(() => IsPlacardTypesVisible);
			}
		}
		bool isPlacardTypesVisible;

		public bool IsPlacardScalesAndPositionsVisible
		{
			get => isPlacardScalesAndPositionsVisible;
			private set
			{
				if (isPlacardScalesAndPositionsVisible == value)
					return;
				isPlacardScalesAndPositionsVisible = value;
				OnPropertyChanged(() => IsPlacardScalesAndPositionsVisible);
			}
		}
		bool isPlacardScalesAndPositionsVisible;

		/// <summary>
		/// The guard is named after AddPlacard by Caliburn.Micro convention; a selection is null
		/// when a preset value matched no option.
		/// </summary>
		public bool CanAddPlacard
		{
			get
			{
				return PlacardTypeSelected != null 
					&& PlacardScaleSelected != null
					&& PlacardPositionSelected != null;
			}
		}

		#endregion

		#region Constructors

		[ImportingConstructor]
		public SchemePlacardAddViewModel(IInfrastructure infr,
			SchemePlacardsService schemePlacardsService)
		{
			_schemePlacardsService = schemePlacardsService;
			// Higher Priority types come first, and Id breaks ties so the order is stable; e.g.
			// priorities 5, 5, 1 with Ids 7, 3, 2 give 3, 7, 2.
			PlacardTypes = new BindableCollection<PlacardTypeOption>(infr.DataContext.PlacardTypes.Values
				.OrderByDescending(t => t.Priority).ThenBy(t => t.Id)
				.Select(t => new PlacardTypeOption(t)));
			PlacardScales = new BindableCollection<PlacardScaleOption>(PlacardScaleOption.CreateCollection());
			// SingleOrDefault yields null if no option has exactly 1.0f, leaving the add action
			// disabled until the user picks a scale.
			PlacardScaleSelected = PlacardScales.SingleOrDefault(s => s.Scale.Equals(1.0f));
			PlacardPositions = new BindableCollection<PlacardPositionOption>(PlacardPositionOption.CreateCollection());
			PlacardPositionSelected = PlacardPositions.SingleOrDefault(p => p.Position == PlacardPosition.Aside);
			IsPlacardTypesVisible = true;
			IsPlacardScalesAndPositionsVisible = true;
		}

		#endregion

		#region ISchemePlacardAdd impl

		/// <summary>
		/// Preselects the option whose Id matches the given type and hides the type picker so the
		/// user cannot change it. A null argument changes nothing. If no option has that Id, the
		/// selection becomes null and CanAddPlacard turns false.
		/// </summary>
		public ISchemePlacardAdd SetDefaultPlacardType(PlacardType defaultPlacardType)
		{
			if (defaultPlacardType is not null)
			{
				PlacardTypeSelected = PlacardTypes.SingleOrDefault(t => t.Id == defaultPlacardType.Id);
				IsPlacardTypesVisible = false;
			}
			return this;
		}

		/// <summary>
		/// Fixes the type, scale and position together and hides both remaining pickers. The scale
		/// uses exact float equality, so only a value that exists in the option list selects an
		/// option.
		/// </summary>
		public ISchemePlacardAdd SetIsPermittedGround(PlacardType groundType, PlacardPosition position, float scale)
		{
			SetDefaultPlacardType(groundType);
			PlacardScaleSelected = PlacardScales.SingleOrDefault(s => s.Scale.Equals(scale));
			PlacardPositionSelected = PlacardPositions.SingleOrDefault(p => p.Position == position);
			IsPlacardScalesAndPositionsVisible = false;
			return this;
		}

		/// <summary>
		/// Only GroundPermit and Gap types can be hidden. For switching devices both also need
		/// IsSchemeGroundAndGapAllowedForSwitches, and GroundPermit additionally needs
		/// canGroundBeAdded. E.g. a non-switching device with VisibleInList true and
		/// canGroundBeAdded false shows Gap but hides GroundPermit.
		/// </summary>
		public ISchemePlacardAdd UpdateTypesVisibility(SchemeSettings schemeSettings, bool isSwitchingDevice, bool canGroundBeAdded)
		{
			PlacardTypes.ForEach(placardType =>
			{
				switch (placardType.Action)
				{
					case PlacardAction.GroundPermit:
						placardType.IsVisible = isSwitchingDevice
							? schemeSettings.IsSchemeGroundAndGapAllowedForSwitches && schemeSettings.IsSchemeGroundAndGapVisibleInList
								&& canGroundBeAdded
							: schemeSettings.IsSchemeGroundAndGapVisibleInList
								&& canGroundBeAdded;
						break;
					case PlacardAction.Gap:
						placardType.IsVisible = isSwitchingDevice
							? schemeSettings.IsSchemeGroundAndGapAllowedForSwitches && schemeSettings.IsSchemeGroundAndGapVisibleInList
							: schemeSettings.IsSchemeGroundAndGapVisibleInList;
						break;
					default:
						placardType.IsVisible = true;
						break;
				}
			});
			return this;
		}

		#endregion

		#region Commands

		/// <summary>
		/// The guard is repeated because the method can be invoked directly. As async void, any
		/// exception thrown by the service is not returned to the caller.
		/// </summary>
		public async void AddPlacard()
		{
			if (PlacardTypeSelected == null || PlacardScaleSelected == null || PlacardPositionSelected == null)
				return;

			var validationResult = await _schemePlacardsService.ValidatePlacard(PlacardTypeSelected.Id,
				PlacardTypeSelected.Action, PlacardIndex);
			switch (validationResult)
			{
				case SchemePlacardValidationResult.Ok:
					TryClose(true);
					break;
				// A duplicate index is only a warning: the dialog closes if the user confirms and
				// stays open otherwise.
				case SchemePlacardValidationResult.NonUniqueIndexWarning:
					if (await GetRelevantModalService().ConfirmAsync(validationResult.GetDescription(), "Всё равно установить"))
						TryClose(true);
					break;
				// All other results block the add: the description is shown and the dialog stays
				// open for correction.
				default:
					await GetRelevantModalService().AlertAsync(validationResult.GetDescription());
					break;
			}
		}

		public void Cancel()
		{
			TryClose(false);
		}

		#endregion
	}
}
