/*
 * Tree browser contract whose only declared member sets the SVG scheme document owner.
 */
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    public interface ISchemeTmTreeBrowserDocument : IDocument
    {
        void SetOwner(ISchemeSvgDocument owner);
    }
}
