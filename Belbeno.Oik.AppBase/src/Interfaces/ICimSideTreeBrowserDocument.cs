/*
 * Side tree browser for CIM data whose owner document is set through one of two methods.
 */
using AppBaseNs.ShellServices;

namespace AppBaseNs.Interfaces
{
    public interface ICimSideTreeBrowserDocument : IDocument, IOrderParentContextResources
    {
        void SetOwnerIsScheme(AppBaseNs.ShellServices.Document owner);
        void SetOwnerIsOperj(AppBaseNs.ShellServices.Document owner);
    }
}
