/*
 * Ties SvgDocumentViewModel to SvgDocumentToolsView as a CustomTools subclass; its only member
 * passes the owning view model to the base constructor.
 */
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Tin.Core;

namespace Belbeno.Oik.Modules.Scheme.Documents.Svg
{
    sealed class SvgDocumentTools : CustomTools<SvgDocumentViewModel, SvgDocumentToolsView>
    {
        internal SvgDocumentTools(SvgDocumentViewModel owner) : base(owner)
        {

        }
    }
}
