/*
 * A dialog view model that lists placard and badge log entries for one scheme element. MEF creates
 * a new instance for each import. SetInput sets the element and the window title, then starts the
 * async void Update, which clears LogItems and awaits DbService.GetPlacardsLogForElement. SetInput
 * returns before that query completes. Any exception from the query is caught inside Update, so a
 * failed load leaves an empty list and nothing reaches the caller.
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
    [Export(typeof(ISchemePlacardsHistory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class SchemePlacardsHistoryViewModel :
        Document,
        ISchemePlacardsHistory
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

        #region Implementation of ISchemePlacardsHistory

        #region Backing field for property Tob

        private Tob? tob;

        #endregion

        public Tob? Tob
        {
            get => tob;
            private set
            {
                // The static Equals copes with null on either side; PropertyChanged is raised only
                // when the element actually changes.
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
        public SchemePlacardsHistoryViewModel(DbService dbService)
        {
            _dbService = dbService;
            DisplayName = "История плакатов и значков";
        }

        public ISchemePlacardsHistory SetInput(Tob tob, Guid? highlightPlacardId = null)
        {
            Tob = tob;
            // The display name is read from the element just stored, which is non-null because the
            // parameter is not nullable.
            DisplayName = "История плакатов и значков " + Tob.GetDisplayName();

            Update();

            return this;
        }

        private async void Update()
        {
            // The list is cleared before the try block, so even a failed query removes entries
            // left from an earlier element.
            LogItems.Clear();
            try
            {
                // Tob! assumes SetInput ran first.
                LogItems.AddRange(await _dbService.GetPlacardsLogForElement(Tob!));
            }
            catch (Exception)
            {
                // The log stays empty when the query cannot be completed.
            }
        }
    }
}
