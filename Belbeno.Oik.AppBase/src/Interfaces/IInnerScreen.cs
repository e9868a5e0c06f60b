/*
 * Caliburn.Micro activatable screen that also supports final disposal and view refresh.
 */
using Caliburn.Micro;

namespace AppBaseNs.Interfaces;

public interface IInnerScreen : INotifyPropertyChangedEx, IActivate, IDeactivate
{
    void FinalDispose ();
    void RefreshView  ();
}
