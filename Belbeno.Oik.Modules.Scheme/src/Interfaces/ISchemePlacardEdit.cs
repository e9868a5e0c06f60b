/*
 * Dialog for editing an existing placard. SetInput passes the placard, and the getters return the
 * chosen scale, position, optional number and comment.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemePlacardEdit :
        IDocument
    {
        PlacardScaleOption PlacardScaleSelected { get; }
        PlacardPositionOption PlacardPositionSelected { get; }
        int? PlacardIndex { get; }
        string PlacardComment { get; }

        ISchemePlacardEdit SetInput(Placard placard);
    }
}
