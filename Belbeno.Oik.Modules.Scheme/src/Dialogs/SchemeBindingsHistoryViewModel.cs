/*
 * A dialog view model that lists the binding log entries of one scheme element. MEF creates a new
 * instance for each import. SetInput stores the element, puts its display name into the title and
 * starts Update, which clears LogItems and refills it from DbService.GetBindingsLogForElement.
 * Update is async void, so SetInput returns before the query finishes, and the list fills in when
 * the awaited result arrives.
 */
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Dialogs
{
    [Export(typeof(ISchemeBindingsHistory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SchemeBindingsHistoryViewModel :
        Document,
        ISchemeBindingsHistory
    {
        #region Private fields

        private readonly DbService _dbService;

        #endregion

        #region Overridden from Document

        public override DialogOptions GetDialogOptions()
        {
            return SchemeDialogOptions.Default;
        }

        #endregion

        #region Implementation of ISchemeBindingsHistory

        #region Backing field for property Tob

        private Tob? tob;

        #endregion

        public Tob? Tob
        {
            get => tob;
            private set
            {
                // The static Equals accepts null on either side, so switching between null and an
                // element works and PropertyChanged fires only on a real change.
                if (Equals(tob, value))
                {
                    return;
                }

                tob = value;
                OnPropertyChanged(nameof(Tob));
            }
        }

        public IObservableCollection<UserActionEquipmentLogDto?> LogItems { get; } =
            new BindableCollection<UserActionEquipmentLogDto?>();

        #endregion

        [ImportingConstructor]
        public SchemeBindingsHistoryViewModel(DbService dbService)
        {
            _dbService = dbService;
            DisplayName = "История привязок";
        }

        public ISchemeBindingsHistory SetInput(Tob tob, Guid? highlightBindingId = null)
        {
            Tob = tob;
            // Tob now holds the non-null argument just assigned, so GetDisplayName is called on
            // that element.
            DisplayName = "История привязок " + Tob.GetDisplayName();

            Update();

            return this;
        }

        private async void Update()
        {
            // Clearing before the await empties the list at once, so entries from an earlier
            // element are not shown while the new query runs.
            LogItems.Clear();
            // Tob! relies on SetInput having set the element before Update runs.
            LogItems.AddRange(await _dbService.GetBindingsLogForElement(Tob!));
        }
    }
}
