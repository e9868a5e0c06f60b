/*
 * Holds a tag, fixed at construction, alongside a settable command that acts on it.
 */
using System.Windows.Input;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.UiServices;

public class CommandPresenter
{
    internal CommandPresenter(TmTag tmTag)
    {
        TmTag   = tmTag;
    }


    public TmTag TmTag { get; }

    public ICommand Command { get; set; }
}
