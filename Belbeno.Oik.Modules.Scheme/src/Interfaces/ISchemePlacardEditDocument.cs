/*
 * Contract for a placard edit document: SetInput takes an existing TmPlacard and returns the
 * interface, and the selected scale, position, nullable index and comment can only be read.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemePlacardEditDocument : IDocument
    {
        SchemePlacardScale PlacardScaleSelected { get; }

        SchemePlacardPosition PlacardPositionSelected { get; }

        int? PlacardIndex { get; }

        string PlacardComment { get; }

        ISchemePlacardEditDocument SetInput(TmPlacard placard);
    }
}
