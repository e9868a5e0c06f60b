// Stand-in for Microsoft.Xaml.Behaviors.Wpf's KeyTrigger (Microsoft.Xaml.Behaviors.Input in the
// package; here in the namespace the code imports). Fires when the key with its modifiers is pressed
// while the element or something inside it has the keyboard focus.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
    public class KeyTrigger : EventTrigger
    {
        private UIElement _source;

        public Key Key { get; set; }

        public ModifierKeys Modifiers { get; set; }

        protected override void OnAttached()
        {
            _source = base.AssociatedObject as UIElement;
            if (_source == null) return;
            _source.KeyDown += OnKey;
        }

        protected override void OnDetaching()
        {
            if (_source == null) return;
            _source.KeyDown -= OnKey;
            _source = null;
        }

        private void OnKey(object sender, KeyEventArgs e)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key && Keyboard.Modifiers == Modifiers)
            {
                InvokeActions(e);
            }
        }
    }
}
