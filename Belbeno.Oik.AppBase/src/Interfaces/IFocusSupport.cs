/*
 * Lets an object try to set its initial focus, returning a bool.
 */
namespace AppBaseNs.Interfaces
{
    public interface IFocusSupport
    {
        bool TryInitializeFocus();
    }
}
