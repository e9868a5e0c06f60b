/*
 * Internal modal service that reports its owner type and is told when a dialog context closes.
 */
namespace AppBaseNs.Interfaces
{
    internal interface IModalServiceInternal :  IModalService
    {
        DocumentOwnerType DocumentOwnerType { get; }

        void OnCloseDialog(IDialogContextInternal dialogContext);
    }
}
