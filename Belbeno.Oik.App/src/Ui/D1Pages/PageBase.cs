/*
 * Base for the three wizard pages, holding two bindable text fields that raise a change
 * notification only when their value changes. The page classes add nothing, so every page shares
 * this shape.
 */
using Caliburn.Micro;

namespace AppNs.Ui.D1Pages {
    public class PageBase : PropertyChangedBase {
        #region Fields and properties

        private string _text1;

        public string Text1 {
            get { return _text1; }
            set {
                // Equal values return early, so bindings are not refreshed for no change.
                if (value == _text1) return;
                _text1 = value;
                NotifyOfPropertyChange(() => Text1);
            }
        }

        private string _text2;

        public string Text2 {
            get { return _text2; }
            set {
                if (value == _text2) return;
                _text2 = value;
                NotifyOfPropertyChange(() => Text2);
            }
        }

        #endregion
    }
}
