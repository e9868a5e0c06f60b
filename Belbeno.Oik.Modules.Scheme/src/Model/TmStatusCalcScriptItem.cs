/*
 * Wraps a status tag binding for display in a list with a checkbox.
 */
using AppBaseNs.DataPresentation;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Model;

/// <summary>
/// Элемент привязки к тегу телесигнализации.
/// </summary>
public class TmStatusCalcScriptItem : PropertyChangedBase
{
    /// <summary>
    /// Привязка к тегу телесигнализации.
    /// </summary>
    public TobBinding Binding { get; }

    public string NameToDisplay => Binding.NameToDisplay;

    public bool IsEnabled 
    {
        get => _isEnabled;
        set
        {
            // The guard skips the change notification when the value is unchanged.
            if (_isEnabled == value)
            {
                return;
            }

            _isEnabled = value;
            NotifyOfPropertyChange(nameof(IsEnabled));
        }
    }

    /// <summary>
    /// Items start enabled.
    /// </summary>
    private bool _isEnabled = true;

    public TmStatusCalcScriptItem(TobBinding binding)
    {
        Binding = binding;
    }
}
