/*
 * Property-grid view shared by the settings dialogs. While the grid generates its rows, it
 * attaches a text converter to Boolean properties and hides rows by PresentationAttribute flags
 * and, for UseSound, by an app setting. A committed edit marks the model modified, and starting OK
 * commits any pending edit first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AppBaseNs.Converters;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace AppBaseNs.Ui.Dialogs.Settings
{
    public partial class SettingsView : UserControl, ISettingsDialogView
    {
        private ISettingsDialogBase _viewModel;

        public SettingsView()
        {
            InitializeComponent();
        }

        void ISettingsDialogView.OnModelLoaded(ISettingsDialogBase viewModel)
        {
            // Set from the model's OnViewLoaded; until then _viewModel is null and the UseSound
            // check below hides nothing.
            _viewModel = viewModel;
        }

        #region ============================================== IDialogSupport ============================================

        public bool IsNoExitByOk => false;

        public void OnOkBegin()
        {
            // Commits a cell still being edited, so its value reaches the settings object before
            // the model validates and saves it.
            PropertyGridElement.CommitEdit();
        }

        public bool HasErrors()
        {
            return false;
        }

        public bool ShowException(Exception exception)
        {
            return false;
        }

        #endregion IDialogSupport

        private void PropertyGridElement_OnAutoGeneratingPropertyDefinition(object sender, AutoGeneratingPropertyDefinitionEventArgs e)
        {
            PropertyDefinition propertyDefinition = e.PropertyDefinition;

            if (propertyDefinition.SourceProperty.PropertyType == typeof(Boolean))
            {
                BoolPresentation boolInfo = propertyDefinition.SourceProperty.GetBoolPresentation();

                Binding convertBinding = (Binding) propertyDefinition.Binding;

                convertBinding.Converter = Converters.Converters.BoolToTextConverter;
                // The property's BoolPresentation is passed as the converter parameter, so each
                // Boolean row can show its own text.
                convertBinding.ConverterParameter = boolInfo;
            }

            PresentationAttribute attribute = propertyDefinition.PropertyDescriptor?.Attributes.OfType<PresentationAttribute>().FirstOrDefault();

            if (attribute != null)
            {
                // Hides the row when DevOnly is set and the DevOnlySettings feature is disabled,
                // or when the attribute's other flag is set outside the matching debug mode.
                if ((attribute.DevOnly && JoFeature.DevOnlySettings.IsDisabled) || (attribute.IsJohn && !DebugUtils.IsJohnDebug))
                    propertyDefinition.Visibility = Visibility.Collapsed;
            }

            if (propertyDefinition.SourceProperty.Name == nameof(UserSettings.UseSound))
            {
                // Fetches app settings from the data context for this row; a null model or null
                // settings leaves the row visible.
                if (_viewModel?.Infrastructure.DataContext.GetAppSettings()?.IsSoundSuspensionDisabled == true)
                {
                    propertyDefinition.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void PropertyGridElement_OnEditEnded(object sender, PropertyGridEditEndedEventArgs e)
        {
            if (e.EditAction == PropertyGridEditEndedAction.Commit && e.NewValue != e.OldValue) // Могут быть триггерные редактирования, не только сменой значения.
            {
                _viewModel.IsModified = true;
            }
        }
    }
}
