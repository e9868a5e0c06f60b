/*
 * Backs the dialog for permitting a ground placard: it collects scale, position and an optional
 * telemetry address string. The constructor presets scale 1.0 and the Aside position, so the
 * dialog can be accepted at once. CanPermitPlacard enables the permit action only while scale and
 * position are set and the address is blank or parses as a status address. PermitPlacard closes
 * with a true result and does no further validation.
 */
using System.Linq;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardPermitGround
{
	[Export(typeof(ISchemePlacardPermitGround)), PartCreationPolicy(CreationPolicy.NonShared)]
	public sealed class SchemePlacardPermitGroundViewModel : Document, ISchemePlacardPermitGround
	{
		public override DialogOptions GetDialogOptions() 
			=> SchemeDialogOptions.PlacardControl;

		#region Properties

		public IObservableCollection<PlacardScaleOption> PlacardScales { get; }
		public PlacardScaleOption PlacardScaleSelected
		{
			get => placardScale;
			set
			{
				if (Equals(placardScale, value))
					return;
				placardScale = value;
				OnPropertyChanged(() => CanPermitPlacard);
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
				OnPropertyChanged(() => CanPermitPlacard);
				OnPropertyChanged(() => PlacardPositionSelected);
			}
		}
		PlacardPositionOption placardPosition;

		public string TmAddrString
		{
			get => tmAddrString;
			set
			{
				if (String.Equals(tmAddrString, value, StringComparison.Ordinal))
					return;
				tmAddrString = value;
				// The address text feeds CanPermitPlacard, so each edit re-evaluates whether the
				// permit action is enabled.
				OnPropertyChanged(() => CanPermitPlacard);
				OnPropertyChanged(() => TmAddrString);
			}
		}
		string tmAddrString;

		/// <summary>
		/// A blank or whitespace address counts as valid, which makes the address optional. Any
		/// other text must parse as a TmType.Status address; e.g. text that fails TmAddr.TryParse
		/// disables the action until it is cleared or corrected.
		/// </summary>
		public bool CanPermitPlacard
		{
			get
			{
				return PlacardScaleSelected != null 
					&& PlacardPositionSelected != null
					&& ((TmAddr.TryParse(TmAddrString, out _, TmType.Status) || string.IsNullOrWhiteSpace(TmAddrString)));
			}
		}

		#endregion

		#region Constructors

		[ImportingConstructor]
		public SchemePlacardPermitGroundViewModel()
		{
			PlacardScales = new BindableCollection<PlacardScaleOption>(PlacardScaleOption.CreateCollection());
			PlacardScaleSelected = PlacardScales.SingleOrDefault(s => s.Scale.Equals(1.0f));
			PlacardPositions = new BindableCollection<PlacardPositionOption>(PlacardPositionOption.CreateCollection());
			PlacardPositionSelected = PlacardPositions.SingleOrDefault(s => s.Position == PlacardPosition.Aside);
		}

		#endregion

		#region Commands

        /// <summary>
        /// Goes through the TmAddrString setter, so pasted text is validated by CanPermitPlacard
        /// exactly like typed text.
        /// </summary>
        public void PasteTmAddrStringFromClipboard()
        {
			TmAddrString = System.Windows.Clipboard.GetText();
        }

		/// <summary>
		/// Only scale and position are rechecked here; the address format is enforced by the
		/// CanPermitPlacard guard.
		/// </summary>
		public void PermitPlacard()
		{
			if (PlacardScaleSelected == null || PlacardPositionSelected == null)
				return;

			TryClose(true);
		}

		public void Cancel()
		{
			TryClose(false);
		}

		#endregion
	}
}
