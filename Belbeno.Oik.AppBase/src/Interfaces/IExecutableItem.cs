/*
 * Lets an item be told to raise its can-execute-changed notification.
 */
namespace AppBaseNs.Interfaces
{
    internal interface IExecutableItem
    {
        void RaiseCanExecuteChanged();
    }
}
