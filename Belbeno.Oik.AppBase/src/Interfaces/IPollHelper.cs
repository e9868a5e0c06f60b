/*
 * Start and stop contract for polling, with optional waits and an exception policy that defaults
 * to suppression.
 */
namespace AppBaseNs.Interfaces
{
    public interface IPollHelper
    {
        bool IsStarted { get; }

        void Activate(bool waitStart, ExceptionPolicy exceptionPolicy = ExceptionPolicy.SuppressExceptions);
        void Deactivate(bool dispose, bool waitStop);
    }
}
