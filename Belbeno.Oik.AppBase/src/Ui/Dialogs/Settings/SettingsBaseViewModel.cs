/*
 * Base for settings dialogs, built as a template. Initialization calls the subclass's
 * LoadActualSettingsCore and then clears the modified flag. OK calls ValidateOkCore and clears the
 * flag only if that succeeded. The loaded view receives this model through OnModelLoaded, and the
 * subclass's settings object reaches it through the ISettingsDialogBase.Settings property.
 */
using AppBaseNs.Interfaces;
using Tin.Core.Commands;
using Telerik.Windows.Controls;
using System.Windows.Input;

namespace AppBaseNs.Ui.Dialogs.Settings
{
    public abstract class SettingsBaseViewModel : DialogBase, ISettingsDialogBase
    {
        private ISettingsDialogView _view;

        #region ============================================== ISettingsDialogBase ============================================
        
        protected abstract object GetSettingsObject();

        object ISettingsDialogBase.Settings => GetSettingsObject();

        #endregion ISettingsDialogBase

        protected abstract void LoadActualSettingsCore();

        protected abstract bool ValidateOkCore();

        #region ============================================== Command ============================================

        public ICommand SaveAndExitCommand { get; }

        #endregion Command

        protected SettingsBaseViewModel()
        {
            SaveAndExitCommand = new RelayCommand(p => DoOk());
        }

        protected override void OnIsModifiedChanged()
        {
            NotifyOfPropertyChange(nameof(OnIsModifiedChanged));

            // Makes WPF re-query CanExecute on commands, so buttons reflect the new modified
            // state.
            CommandManager.InvalidateRequerySuggested();
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            this._view = view as ISettingsDialogView;
            // Hands the view this model so it can set IsModified and reach Infrastructure; a view
            // that does not implement ISettingsDialogView gets nothing.
            this._view?.OnModelLoaded(this);
        }

        public override object GetView(object context = null)
        {
            return _view ?? base.GetView(context);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            LoadActualSettings();

            RefreshView();
        }

        private void LoadActualSettings()
        {            
            LoadActualSettingsCore();

            // Loading counts as the unmodified baseline, so the values just loaded do not mark the
            // dialog as changed.
            SetIsModifiedProtected(false);
        }

        protected override bool ValidateOk()
        {
            if (!ValidateOkCore())
                return false;

            SetIsModifiedProtected(false);

            return true;
        }
    }
}
