/*
 * A view model for a dialog about one accumulator value (TmAccum), configured through chained
 * calls. The constructor reads the application settings once. SetOwner stores the owning scheme
 * document and copies three display flags from the current user settings. SetInput stores the
 * accumulator. Prepare must come after SetInput, because it reads the accumulator's address and
 * asks IOikDataApi for the channel and RTU names. Each private setter raises PropertyChanged only
 * when the value changes, so a repeated call with the same data causes no UI update.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Dialogs
{
    [Export(typeof(ISchemeTmAccum))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SchemeTmAccumViewModel :
        Document,
        ISchemeTmAccum
    {
        #region Private fields

        private readonly IInfrastructure _infr;
        private readonly IOikDataApi _api;
        /// <summary>
        /// Set by SetOwner; null until then.
        /// </summary>
        private ISchemeSvgCimDocument? _owner;

        #endregion

        #region Overridden from Document

        public override DialogOptions GetDialogOptions()
        {
            return SchemeDialogOptions.Default;
        }

        #endregion

        #region Implementation of ISchemeTmAccum

        #region Backing field for property TmAccum

        private TmAccum? tmAccum;

        #endregion

        public TmAccum? TmAccum
        {
            get => tmAccum;
            private set
            {
                // The comparison uses the == operator for TmAccum, and PropertyChanged fires only
                // when that reports a difference.
                if (tmAccum == value)
                {
                    return;
                }

                tmAccum = value;
                OnPropertyChanged(nameof(TmAccum));
            }
        }

        #region Backing field for property TmChannelName

        private string? tmChannelName;

        #endregion

        public string? TmChannelName
        {
            get => tmChannelName;
            private set
            {
                // Ordinal comparison treats names that differ only in case, such as "Ch1" and
                // "ch1", as different, so such a change still notifies the view.
                if (string.Equals(tmChannelName, value, StringComparison.Ordinal))
                {
                    return;
                }

                tmChannelName = value;
                OnPropertyChanged(nameof(TmChannelName));
            }
        }

        #region Backing field for property TmRtuName

        private string? tmRtuName;

        #endregion

        public string? TmRtuName
        {
            get => tmRtuName;
            private set
            {
                if (string.Equals(tmRtuName, value, StringComparison.Ordinal))
                {
                    return;
                }

                tmRtuName = value;
                OnPropertyChanged(nameof(TmRtuName));
            }
        }

        #region Backing field for property IsTmAddrVisible

        private bool isTmAddrVisible;

        #endregion

        /// <summary>
        /// Along with the next two flags, this is filled from user settings in SetOwner and stays
        /// false until SetOwner is called.
        /// </summary>
        public bool IsTmAddrVisible
        {
            get => isTmAddrVisible;
            private set
            {
                if (isTmAddrVisible == value)
                {
                    return;
                }

                isTmAddrVisible = value;
                OnPropertyChanged(nameof(IsTmAddrVisible));
            }
        }

        #region Backing field for property IsTmChangeTimeVisible

        private bool isTmChangeTimeVisible;

        #endregion

        public bool IsTmChangeTimeVisible
        {
            get => isTmChangeTimeVisible;
            private set
            {
                if (isTmChangeTimeVisible == value)
                {
                    return;
                }

                isTmChangeTimeVisible = value;
                OnPropertyChanged(nameof(IsTmChangeTimeVisible));
            }
        }

        #region Backing field for property IsTmValueFlagsCompactForm

        private bool isTmValueFlagsCompactForm;

        #endregion

        public bool IsTmValueFlagsCompactForm
        {
            get => isTmValueFlagsCompactForm;
            private set
            {
                if (isTmValueFlagsCompactForm == value)
                {
                    return;
                }

                isTmValueFlagsCompactForm = value;
                OnPropertyChanged(nameof(IsTmValueFlagsCompactForm));
            }
        }

        #region Implementation of ISchemeTmAccum

        /// <summary>
        /// This property is getter-only and assigned once in the constructor, so later changes to
        /// the app settings do not affect an open instance.
        /// </summary>
        public bool UseSchemeBoldValues
        {
            get;
        }

        #endregion

        #endregion

        [ImportingConstructor]
        public SchemeTmAccumViewModel(
            IInfrastructure infr,
            IOikDataApi api)
        {
            _infr = infr;
            _api = api;

            var appSettings = _infr.DataContext.GetAppSettings();
            UseSchemeBoldValues = appSettings.UseSchemeBoldValues;
        }

        public ISchemeTmAccum SetOwner(ISchemeSvgCimDocument owner)
        {
            _owner = owner;

            // User settings are read when SetOwner runs, not at construction, so the flags reflect
            // the settings at that moment.
            var userSettings = _infr.DataContext.GetUserSettings();
            IsTmAddrVisible = userSettings.IsSchemeTmAddrVisible;
            IsTmChangeTimeVisible = userSettings.IsSchemeTmChangeTimeVisible;
            IsTmValueFlagsCompactForm = userSettings.IsSchemeTmValueFlagsCompactForm;

            return this;
        }

        public ISchemeTmAccum SetInput(TmAccum accum)
        {
            TmAccum = accum;

            return this;
        }

        public async Task Prepare()
        {
            // TmAccum! requires SetInput to have run. Item1 of the address tuple is taken as the
            // channel and Item2 as the RTU.
            var tmAddr = TmAccum!.TmAddr.GetTuple();
            var ch = tmAddr.Item1;
            var rtu = tmAddr.Item2;

            // The two lookups are awaited one after another. The RTU lookup needs both the channel
            // and the RTU number, e.g. channel 3 and RTU 7 give GetRtuName(3, 7).
            TmChannelName = await _api.GetChannelName(ch);
            TmRtuName = await _api.GetRtuName(ch, rtu);
        }
    }
}
