/*
 * The property grid view of the property-grid editor. It adjusts definitions as the grid generates
 * them. Bool properties get a text converter, and a property marked for initial focus is
 * remembered. Once loaded, the view opens editing on that property or on the first property by
 * order. As dialog support, it commits the pending edit at OK and reports no errors of its own.
 */
using System;
using System.Linq;
using AppBaseNs.Converters;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace AppBaseNs.Ui.Editors;

public partial class PropertyGridEditorView : System.Windows.Controls.UserControl, IPropertyGridEditorView
{
    private IPropertyGridEditorDocument _viewModel;

    public PropertyGridEditorView()
    {
        InitializeComponent();
    }

    public void OnModelLoaded(IPropertyGridEditorDocument viewModel)
    {
        _viewModel = viewModel;
    }

    #region IDialogSupport
    public bool IsNoExitByOk => false;

    public void OnOkBegin()
    {
        // Commits the value still in an open cell editor so it reaches the bound object before OK
        // is checked.
        PropertyGridElement.CommitEdit();
    }

    public bool HasErrors()
    {
        // The view itself reports no validation errors and handles no exceptions.
        return false;
    }

    public bool ShowException(Exception exception)
    {
        return false;
    }
    #endregion
    #region Events

    private void PropertyGridElement_OnAutoGeneratingPropertyDefinition(object sender, AutoGeneratingPropertyDefinitionEventArgs e)
    {
        PropertyDefinition propDefinition = e.PropertyDefinition;

        #region BoolPresentation

        if (propDefinition.SourceProperty.PropertyType == typeof(bool))
        {
            BoolPresentation boolPresentation = propDefinition.SourceProperty.GetBoolPresentation();
            // The cast throws if the definition's binding is not a Binding.
            Binding? boundProperty = (Binding)propDefinition.Binding;

            boundProperty.Converter = Converters.Converters.BoolToTextConverter;
            // The property's BoolPresentation travels as the converter parameter and selects the
            // text shown for true or false.
            boundProperty.ConverterParameter = boolPresentation;
        }

        #endregion
        #region InitialFocus

        var attr = propDefinition.PropertyDescriptor?.Attributes.OfType<PresentationAttribute>().FirstOrDefault();
        if (attr != null && attr.IsInitialFocus)
        {
            // If several properties are marked, the last one generated wins, because each one
            // overwrites this field.
            _initialPropertyDefinition = propDefinition;
        }

        #endregion
    }

    private PropertyDefinition _initialPropertyDefinition;

    private void PropertyGridElement_OnLoaded(object sender, RoutedEventArgs e)
    {

        // Deferring through the dispatcher lets the grid finish its current work, such as
        // generating definitions, before editing starts.
        Dispatcher.BeginInvoke(() =>
        {
            var enumerator = _initialPropertyDefinition
                ?? PropertyGridElement.PropertyDefinitions.OrderBy(it => it.OrderIndex).FirstOrDefault();

            // Cleared so that a later Loaded falls back to ordering unless definitions are
            // generated again.
            _initialPropertyDefinition = null;

            if (enumerator != null)
            {
                PropertyGridElement.BeginEdit(enumerator);
            }
        });
    }

    private void PropertyGridElement_OnEditEnded(object sender, PropertyGridEditEndedEventArgs e)
    {
    }
    #endregion
}
