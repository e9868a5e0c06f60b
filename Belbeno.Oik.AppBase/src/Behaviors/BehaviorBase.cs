using System.Windows;

namespace AppBaseNs.Behaviors
{
    /// <summary>
    /// A behaviour over one target element: attaching runs OnSetup, detaching runs OnCleanup.
    /// </summary>
    public abstract class BehaviorBase<T> where T : FrameworkElement
    {
        public T TargetObject { get; private set; }

        public void Attach(T target)
        {
            TargetObject = target;
            OnSetup();
        }

        public void Detach()
        {
            OnCleanup();
            TargetObject = null;
        }

        protected abstract void OnSetup();

        protected abstract void OnCleanup();
    }
}
