/*
 * Button widget whose command runs delegates supplied by the caller, either through the
 * constructor or later through the two properties. It is exported as a non-shared part, so each
 * import gets its own instance.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Widgets;

[Export(typeof(IDelegateButton))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class DelegateButton : ButtonBase, IDelegateButton, IOverlayDocument
{
    Action<object> _execute;
    Predicate<object> _canExecute;

    /// <param name="canExecute">
    ///   Если параметр отсутствует (или null), то команда доступна всегда
    /// </param>
    public DelegateButton(Action<object> execute = null, Predicate<object> canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public Action<object> ExecuteDelegate
    {
        get => _execute;
        set => _execute = value;
    }

    public Predicate<object> CanExecuteDelegate
    {
        get => _canExecute; 
        set => _canExecute = value;
    }

    [DebuggerStepThrough]
    protected override bool CanExecuteImpl(object parameter)
    {
        // With no predicate, the command can always execute; otherwise the predicate decides.
        return _canExecute == null || _canExecute(parameter);
    }

    protected override void ExecuteCoreMain(object parameter)
    {
        // With no execute delegate, running the command does nothing.
        _execute?.Invoke(parameter);
    }
}
