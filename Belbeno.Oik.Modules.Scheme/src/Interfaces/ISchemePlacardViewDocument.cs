/*
 * Contract for a placard view, filled through two Set overloads that pair a placard with either a
 * status or a tech object, and exposing two read-only flags.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemePlacardViewDocument: IDocument
    {
        bool IsEditCalled { get;  }
        bool IsRemoveCalled { get;  }

        void Set(TmPlacard placard, TmStatus tmStatus);

        void Set(TmPlacard placard, TmTechObject tob);
    }
}
