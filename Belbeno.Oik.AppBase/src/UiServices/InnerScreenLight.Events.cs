/*
 * Gives the light inner screen a one-time final dispose: the first call runs the release hook, and
 * later calls return at once.
 */
namespace AppBaseNs.UiServices
{
    public abstract partial class InnerScreenLight
    {
        public bool InDisposing { get; private set; }

        /// <summary>Called once when the owner closes for good.</summary>
        public void FinalDispose()
        {
            if (InDisposing) return;
            // Set before the hook runs, so a FinalDispose call made from inside the hook returns
            // early.
            InDisposing = true;
            ReleaseManagedResources();
        }

        protected virtual void ReleaseManagedResources() { }
    }
}
