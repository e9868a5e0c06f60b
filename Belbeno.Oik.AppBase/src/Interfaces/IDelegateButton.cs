/*
 * Button whose execute and can-execute behaviour come from nullable delegates.
 */
using System;

namespace AppBaseNs.Interfaces
{
    public interface IDelegateButton : IButton
    {
        Action<object?>? ExecuteDelegate { get; set; }
        Predicate<object?>? CanExecuteDelegate { get; set; }
    }
}
